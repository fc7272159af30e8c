using System;
using System.Diagnostics;
using Installer.Core.Extensions;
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
                using var currentProcess = Process.GetCurrentProcess();
                using var parentProcess = currentProcess.Parent();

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
