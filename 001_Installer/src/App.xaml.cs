using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using static Installer.Core.Utilities.DeviceDataBundlesCollectionUtility;
using Installer.Utilities;
using Installer.Utilities.AppStartupOperationManager;
using Installer.Utilities.AdvertsReader.AdvertsImagesReader;
using Installer.Utilities.SpecialModeSelector;
using Installer.Views;

namespace Installer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Properties & Variables region

        // The main application window

        private static MainWindow _installerMainWindow;

        /// <summary>
        /// Created on first access, so code that never reads this property never builds a main
        /// window. The lazy creation has no locking, so it assumes access from the UI thread only.
        /// </summary>
        public static MainWindow InstallerMainWindow
        {
            get { return _installerMainWindow ?? (_installerMainWindow = new MainWindow()); }
        }

        #endregion

        #region Constructor region

        public App()
        {
            Startup += App_Startup;
        }

        #endregion

        #region Methods region

        /// <summary>
        /// Marking the exception handled keeps the dispatcher running instead of ending the
        /// process, so a UI-thread exception is logged, then the app continues.
        /// </summary>
        private static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;
                Logger.Exception(e.Exception);
            }
            catch (Exception ux)
            {
                Logger.Exception(ux, "Something went wrong correlated with DispatcherUnhandledException.");
            }   
        }

        /// <summary>
        /// Fire-and-forget: nothing awaits these tasks, so callers must not assume the device or
        /// driver data is ready when this returns.
        /// </summary>
        private static void StartCollectingDataAboutDriversAndDevicesInBackground()
        {
            // To save the time user is waiting for loading of driver's details,
            // we will get that data in background right after the app loads the first view. 
            // It has to be async, otherwise UI would be blocked (we call native WinAPIs - very time-consuming. We wait for OS to respond).

            // First of all, we need to obtain three kinds of reports:
            // 1. Advert Images
            // 2. Advert Facts
            // 3. Devices connected to the computer ("Display Devices" and "Sound, video, and game controllers" categories) and supported by Installer.
            //    We need "driver id" with other stuff about device (e.g. device ID).


            AdvertsImagesReader.AdvertImageModels.Start();
            Utilities.AdvertsReader.AdvertsFactsReader.AdvertFactModels.Start();

            // In background.
            Task.Run<bool>(CfgMgr32Api.ScanForHardwareChanges)
                // next, the task to perform upon completion of the previous
                .ContinueWith(res =>
                    Task.Run(() =>
                    {
                        // This runs only after the hardware rescan task finishes, so the device
                        // lists reflect the refreshed device tree. It runs whatever the rescan's
                        // result, including a fault.
                        DisplayAndAudioDevicesSupportedByInstaller.Start();
                        // Started after the supported-device collection within the same task, so
                        // the two collections begin in this order.
                        IntelDisplayDevicesSupportedByInstallerWithDriversInUse.Start();
                    }));
        }


        private static void ShowFatalErrorDetailedMessageBox(Exception ex)
        {
            MessageBox.Show(ex.ToString(),Lang.InventedName_InstallerNameLabel,MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion

        #region Events handlers

        /// <summary>
        /// The handler is attached in Startup, so exceptions thrown before this point are not
        /// covered by it.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// The three outcomes differ. True shows the UI, false does nothing here, and null closes
        /// the app with a general error code.
        /// </summary>
        private void InitialiseApp(object sender, StartupEventArgs e)
        {
            try
            {
                // Set Shutdown Mode to explicit shutdown
                Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // Execute operations needed to start app
                bool? operationsSuccessfullyFinished = AppStartupOperationManager.ExecuteOperations();

                // Check if the startup operations execution successfully finished
                if (operationsSuccessfullyFinished.HasValue && operationsSuccessfullyFinished.Value)
                {
                    // Secures the temporary folder for the whole run, now that the logger is prepared.
                    _ = Core.Utilities.SingletonBase<Core.Utilities.Security.TempFolderSecurityUtility>.Instance;

                    // Create start window of the installer
                    var startWindow = new StartWindow();
                    
                    // Now if the app working mode is different than standard, we do not want to show anything to the user (because we are in background listener mode, or shutting down computer to do the cleaning)

                    // In case of special mode is selected and has to be executed, we do not want to show the UI.
                    // However, we want to keep the app for a while to do the final cleaning of the PC after the updated (if the mode specifies so).
                    if (SingletonBase<SpecialModesSelectionUtility>.Instance.ModeToBeExecuted != null)
                        SingletonBase<SpecialModesSelectionUtility>.Instance.StartSpecialModeIfNeeded(startWindow);
                    // Colliding mode switches: ModeToBeExecuted has set their exit code; no window.
                    else if (SingletonBase<SpecialModesSelectionUtility>.Instance.ExitCode != WinExitCodes.SUCCESS)
                    {
                        AppShutdownManager.CloseApp(false, SingletonBase<SpecialModesSelectionUtility>.Instance.ExitCode, false);
                        return;
                    }


                    // If special mode is not selected
                    if (!SingletonBase<SpecialModesSelectionUtility>.Instance.IsAnyModeExecuting)
                    {
                        // Shown only when no special mode is running, so silent modes never
                        // display a window.
                        startWindow.Show();

                        // Started only after the window is shown, so the first view appears before
                        // the slow native scans begin.
                        StartCollectingDataAboutDriversAndDevicesInBackground();
                    }
                }
                else if (operationsSuccessfullyFinished == null)
                {
                    // Reached only when the startup operations return null. When they return
                    // false, the failed operation has closed the app or shown a window that does.
                    AppShutdownManager.CloseApp(false, WinExitCodes.ERROR, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ShowFatalErrorDetailedMessageBox(ex);
                // Exits the process at once with the general error code, after the user has
                // dismissed the message box.
                Environment.Exit(ExitCodesManager.GetExitCode(WinExitCodes.ERROR));
            }
        }

        #endregion
    }
}
