using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Tells how the application was started, from the process that started it.
    /// </summary>
    public static class AppStartupManagamentUtility
    {
        private static readonly Lazy<StartUpModeType> StartUpModeLazy = new Lazy<StartUpModeType>(GetStartUpMode);

        /// <summary>
        /// Found once: the starting process doesn't change while the application runs.
        /// </summary>
        public static StartUpModeType StartUpMode => StartUpModeLazy.Value;

        private static StartUpModeType GetStartUpMode()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    $"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {Environment.ProcessId}");
                var parentProcessId = searcher.Get().Cast<ManagementBaseObject>()
                    .Select(p => Convert.ToInt32(p["ParentProcessId"]))
                    .First();
                using var parentProcess = Process.GetProcessById(parentProcessId);

                return parentProcess.ProcessName.ToLowerInvariant() switch
                {
                    "devenv" => StartUpModeType.DebugVisualStudio,
                    "explorer" => StartUpModeType.WindowsExplorer,
                    "cmd" => StartUpModeType.CommandLinePrompt,
                    "powershell" or "pwsh" => StartUpModeType.WindowsPowerShell,
                    _ => StartUpModeType.Undefined
                };
            }
            catch (Exception e)
            {
                // The starting process may have exited already.
                Logger.Exception(e, "Something went wrong while finding how the application was started.");
            }

            return StartUpModeType.Undefined;
        }
    }
}
