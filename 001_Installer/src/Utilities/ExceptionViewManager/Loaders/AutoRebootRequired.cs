using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Helpers;
using Installer.MVVM.Common;
using Installer.Utilities.SpecialModeSelector.Modes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.Utilities.ExceptionViewManager.Loaders;

/// <summary>
/// Exception view loader for when an automatic reboot is necessary.
/// </summary>
[ExceptionViewLoader(HandledExceptionType.AutoRebootRequired)]
public class AutoRebootRequired : IExceptionViewLoader
{
    /// <summary>
    /// Error header.
    /// </summary>
    public string Header => Core.Resources.Languages.Lang.ExceptionView_RebootRequiredHeader;

    /// <summary>
    /// Error description.
    /// </summary>
    public string Description => Core.Resources.Languages.Lang.ExceptionView_RebootRequiredDescription;

    /// <summary>
    /// Buttons to display with error.
    /// </summary>
    public Dictionary<string, ICommand> Buttons => new Dictionary<string, ICommand>
                                                   {
                                                       {
                                                           Core
                                                           .Resources.Languages.Lang.AutoRebootRequiredView_AutoInstallBtnLabel,
                                                           new AsyncCommand(ExecuteAutoRebootAsync)
                                                       },
                                                       {
                                                           Core.Resources.Languages.Lang.Common_RebootNow,
                                                           new RelayCommand(Reboot)
                                                       },
                                                       {
                                                           Core.Resources.Languages.Lang.Common_OkLabel,
                                                           new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: true, exitCode: ExitCode))
                                                       },
                                                   };

    /// <summary>
    /// Gets the exit code associated with an operation that requires an automatic reboot.
    /// </summary>
    public WinExitCodes ExitCode => WinExitCodes.REBOOT_REQUIRED_BEFORE_SETUP;

    /// <summary>
    /// Executes an automatic reboot of the system, if possible and necessary.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation of the reboot.</returns>
    private static async Task ExecuteAutoRebootAsync()
    {
        // Any failure to schedule the run-once task, or a false result, falls through to the
        // RebootRequired screen instead of rebooting.
        try
        {
            // On the next start the scheduled task runs a fresh install with the "/unsigned"
            // argument, in the start-installation stage.
            if (await GeneralHelpers.ConfigureRunOnceTaskForAutoInstallAsync(deviceOperationType: DeviceOperationType.StartOver,
                    autoInstallStage: Constants.AutoInstallMode_InstallationStage_StartInstallation,
                    additionalParams: new string[] { "/unsigned" }).ConfigureAwait(true))
            {
                // Reboots only after the task is configured, so the install resumes after the
                // restart.
                AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.REBOOTING_SYSTEM, reboot: true);

                return;
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while executing automatic reboot.");
        }

        // The view model is built off the UI thread, and ConfigureAwait(true) returns to the UI
        // context before the stage is displayed.
        var stageViewModel = await Task.Run(() => new ViewModels.InstallerStages.ErrorStageViewModel(HandledExceptionType.RebootRequired)).ConfigureAwait(true);
        await SingletonBase<ViewModels.MainWindowViewModel>.Instance.DisplayStageAsync(stageViewModel).ConfigureAwait(true);
    }

    /// <summary>
    /// Reboots the system by closing the application.
    /// </summary>
    private static void Reboot()
    {
        AppShutdownManager.CloseApp(cleanUp: true, exitCode: WinExitCodes.REBOOTING_SYSTEM, reboot: true);
    }
}
