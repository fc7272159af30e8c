/*
 * Ends the installer in a fixed sequence: close every open WPF window, optionally stop temp-folder
 * securing and dispose the temp-folder manager, optionally schedule an OS restart, then shut the
 * WPF application down with a mapped exit code. Each step catches and logs its own exceptions, so
 * a failure in one does not stop the steps after it. A static IsClosing flag lets the shutdown run
 * at most once and suppresses the reboot request once it has been set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.Utilities.Security;

namespace Installer.Utilities;

public static class AppShutdownManager
{
    /// <summary>
    /// Set by ShutDownApp on its first run; after that, any later CloseApp call skips both the
    /// reboot and the shutdown.
    /// </summary>
    private static bool IsClosing { get; set; }

    public static void CloseApp(bool           cleanUp,
                                WinExitCodes exitCode,
                                bool           reboot = false)
    {
        try
        {
            CloseUIWindow();
            if (cleanUp) CleanUpTemps();
            if (reboot) RebootSystem();
            ShutDownApp(exitCode);
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }
    }

    private static void CloseUIWindow()
    {
        try
        {
            Logger.Message("Closing the user interface window.");
            Application.Current?.Windows.OfType<Window>().ToList().ForEach(win => { win?.Close(); });
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }
    }

    private static void CleanUpTemps()
    {
        try
        {
            Logger.Message("Cleaning of temporary folders...");
            Core.Utilities.SingletonBase<TempFolderSecurityUtility>.Instance.StopFolderSecuring();
            Core.Utilities.SingletonBase<TempFolderManagementUtility>.Instance.Dispose();
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }
    }

    private static void ShutDownApp(WinExitCodes exitCode)
    {
        try
        {
            if (IsClosing) return;
            IsClosing = true;
            // The caller's WinExitCodes value is translated by ExitCodesManager, and the
            // translated number is what the application exits with.
            var finalExitCode = ExitCodesManager.GetExitCode(exitCode);
            Logger.Message($"Exiting application with exit code {finalExitCode}...");
            LoggerHelpers.AddMessageWithLoggingEnd();
            Process.GetCurrentProcess().Close();
            Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(finalExitCode); });
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }
    }

    private static void RebootSystem()
    {
        try
        {
            if (IsClosing) return;
            Logger.Message("Rebooting system...");
            // The -t 2 argument delays the restart by two seconds, so the application shutdown
            // that CloseApp runs next still happens first.
            Process.Start("shutdown.exe", "-r -t 2");
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }
    }
}
