/*
 * Error screen for a failed driver operation. The constructor creates its commands, then fills the
 * header and description from the operation type and an optional Windows error code: with a code,
 * the text gets a code-specific message, the code in hex and the installer exit code, and the
 * reboot-with-auto-install button may be shown; without one, a generic message and the exit code
 * are used. An exception while building this text is logged by the inner setters, rethrown, and
 * replaced by fatal-failure text. The remaining commands open support links or the log file, close
 * the app, or schedule a reinstall after reboot.
 */
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Utilities;
using Installer.Utilities.SpecialModeSelector.Modes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using System.Windows;
using System.Windows.Input;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Helpers;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;

namespace Installer.ViewModels.InstallerStages
{
    public class DriverMainOperationErrorsViewModel : BaseViewModel
    {
        private readonly DeviceOperationType _deviceOperationType;
        private readonly int? _winApiErrorCode;

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.None;

        /// <summary>
        /// Expression-bodied, so each read builds a new dictionary; the keys "1" and "2" map to the
        /// two link-opening commands.
        /// </summary>
        public Dictionary<string, ICommand> InstallationFailedMessage_LinkValues => new Dictionary<string, ICommand>()
        {
            {"1", OpenIntelCustomerSupportInBrowserCmd},
            {"2", OpenIntelGraphicsWindowsDchDriversInBrowserCmd}
        };

        private readonly OperationErrorsModel _driverMainOperationErrorsModel = new OperationErrorsModel();

        /// <summary>
        /// winApiErrorCode defaults to null, which selects the path without a Windows error code.
        /// </summary>
        public DriverMainOperationErrorsViewModel(DeviceOperationType deviceOperationType, int? winApiErrorCode = null)
        {
            _deviceOperationType = deviceOperationType;
            _winApiErrorCode = winApiErrorCode;

            OpenIntelCustomerSupportInBrowserCmd = new AsyncCommand(OpenIntelCustomerSupportInBrowserAsync);
            OpenIntelGraphicsWindowsDchDriversInBrowserCmd = new AsyncCommand(OpenIntelGraphicsWindowsDchDriversInBrowserAsync);
            OpenLogInNotepadCmd = new AsyncCommand(OpenLogInNotepadAsync);
            RestartWithAutoInstallCmd = new AsyncCommand(ExecuteAutoRebootAsync);
            CloseAppCmd = new RelayCommand(CloseApp);

            // Runs after every command exists; SetErrorsModel catches exceptions from both of its
            // paths and shows the fatal-failure text instead.
            SetErrorsModel(_deviceOperationType, _winApiErrorCode);
        }
        #region Properties
        public IAsyncCommand OpenIntelCustomerSupportInBrowserCmd { get; private set; }
        public IAsyncCommand OpenIntelGraphicsWindowsDchDriversInBrowserCmd { get; private set; }
        public IAsyncCommand OpenLogInNotepadCmd { get; private set; }
        public IAsyncCommand RestartWithAutoInstallCmd { get; private set; }
        public IRelayCommand CloseAppCmd { get; private set; }


        public string OperationErrorsHeader
        {
            get
            {
                return _driverMainOperationErrorsModel.OperationErrorsHeader ?? string.Empty;
            }
            set
            {
                _driverMainOperationErrorsModel.OperationErrorsHeader = value;
                OnPropertyChanged(nameof(OperationErrorsHeader));
            }
        }

        public string OperationDescription
        {
            get
            {
                return _driverMainOperationErrorsModel.OperationDescription ?? string.Empty;
            }
            set
            {
                _driverMainOperationErrorsModel.OperationDescription = value;
                OnPropertyChanged(nameof(OperationDescription));
            }
        }

        public bool IsRebootWithAutoInstallButtonVisible
        {
            get
            {
                return _driverMainOperationErrorsModel.IsRebootWithAutoInstallButtonVisible;
            }
            set
            {
                _driverMainOperationErrorsModel.IsRebootWithAutoInstallButtonVisible = value;
                OnPropertyChanged(nameof(IsRebootWithAutoInstallButtonVisible));
            }
        }
        #endregion

        #region Command methods

        private static Task OpenLogInNotepadAsync()
        {
            return Task.Run(() =>
                {
                    // When the log file does not exist the task completes without doing anything.
                    if (System.IO.File.Exists(LoggerHelpers.DefaultLogFilePath))
                    {
                        Core.Helpers.GeneralHelpers.OpenFileInNotepad(LoggerHelpers.DefaultLogFilePath);
                    }
                });
        }

        /// <summary>
        /// Opens a fixed link from the language resources on a pool thread; the task completes when
        /// the helper returns.
        /// </summary>
        private static Task OpenIntelCustomerSupportInBrowserAsync()
        {
            return Task.Run(() => GeneralHelpers.OpenLinkInBrowser(Lang.Link_IntelDriverSupportAssistant));
        }

        private static Task OpenIntelGraphicsWindowsDchDriversInBrowserAsync()
        {
            return Task.Run(() => GeneralHelpers.OpenLinkInBrowser(Lang.Link_IntelGraphicsDchDrivers));
        }


        private static void CloseApp()
        {
            // Closing from the error screen reports ERROR as the exit code, not a
            // user-requested exit.
            Utilities.AppShutdownManager.CloseApp(true, Core.Models.Enums.WinExitCodes.ERROR);
        }

        #endregion Command methods

        private static string GetErrorHeader(DeviceOperationType deviceOperationType)
        {
            // StartOver and Update share the installation header; an unlisted type throws, and
            // SetErrorsModel turns that into the fatal-failure text.
            return deviceOperationType switch
            {
                DeviceOperationType.Uninstallation => Lang.ExceptionView_UninstallationFailedHeader,
                DeviceOperationType.StartOver => Lang.ExceptionView_InstallationFailedHeader,
                DeviceOperationType.Update => Lang.ExceptionView_InstallationFailedHeader,
                DeviceOperationType.Repair => Lang.ExceptionView_RepairFailedHeader,
                _ => throw new InvalidEnumArgumentException("The type of device operation is unimplemented.")
            };
        }

        private static string GetDescriptionWithOperationTypeOnly(DeviceOperationType deviceOperationType)
        {
            // Same shape as GetErrorHeader; it is also the fallback for unsupported error codes,
            // so an unlisted type throws on either path.
            return deviceOperationType switch
            {
                DeviceOperationType.Uninstallation => Lang.UninstallationFailed_Message,
                DeviceOperationType.StartOver => Lang.InstallationFailed_Message,
                DeviceOperationType.Update => Lang.InstallationFailed_Message,
                DeviceOperationType.Repair => Lang.ExceptionView_RepairFailedDescription,
                _ => throw new InvalidEnumArgumentException("The type of device operation is unimplemented.")
            };
        }

        private static string GetDescriptionWithErrorDetails(DeviceOperationType deviceOperationType, int winApiErrorCode)
        {
            // Known codes choose a dedicated message whatever the operation type; the default arm
            // wraps statements in an immediately invoked Func<string> so it can log a warning
            // before falling back to the operation-type message. Example: code 5 logs that 5 is
            // not supported and returns the generic message for the operation.
            return winApiErrorCode switch
            {
                // 103 Attempt to install a version older than the installed version.
                103 => Lang.InstallationFailed_WinApi103ErrorDescription,
                // 0xE0000217 The Driver has been downgraded
                -536870377 => Lang.InstallationFailed_WinApi217ErrorDescription,
                //0XC0000247
                -1073741241 => Lang.InstallationFailed_WinApi247ErrorDescription,
                //ERROR_SERVICE_MARKED_FOR_DELETE 1072
                1072 => Lang.InstallationFailed_WinApi1072ErrorDescription,
                _ => ((Func<string>)(() =>
                {
                    Core.Utilities.Logging.Logger.Warning($"The specified {nameof(winApiErrorCode)} = {winApiErrorCode} is not supported.");
                    return GetDescriptionWithOperationTypeOnly(deviceOperationType);
                }))(),
            };
        }

        /// <summary>
        /// Determines whether a button for autoinstallation reboot is needed
        /// based on Windows api error code.
        /// </summary>
        /// <param name="winApiErrorCode">Windows Api Error Code</param>
        /// <returns>True or false depending on the passed WinApiErrorCode</returns>
        private static bool IsRebootWithAutoInstallButtonNeeded(int winApiErrorCode)
        {
            // Only the downgrade and service-marked-for-delete codes offer the reboot-and-reinstall
            // button; every other code, including 103 and 247, hides it.
            return winApiErrorCode switch
            {
                // 0xE0000217 The Driver has been downgraded
                -536870377 => true,
                //ERROR_SERVICE_MARKED_FOR_DELETE 1072
                1072 => true,
                _ => false,
            };
        }

        /// <summary>
        /// Result shape: mainMsg, a newline, the exit-code prefix, a space, the code and a closing
        /// period.
        /// </summary>
        private static string GetDescriptionWithInstallerErrorCode(string mainMsg)
        {
            // The exit code shown is always the one for ERROR, whatever the real
            // failure was.
            return mainMsg + $"\n{Lang.ExceptionView_InstallerExitCodePrefix} {ExitCodesManager.GetExitCode(Core.Models.Enums.WinExitCodes.ERROR)}.";
        }

        /// <summary>
        /// Result shape: mainMsg, then a line with the system-error prefix and the hex code, then
        /// the same exit-code line as GetDescriptionWithInstallerErrorCode. Example: for 1072 the
        /// middle line ends in 0x00000430.
        /// </summary>
        private static string GetDescriptionWithInstallerAndWindowsErrorCode(string mainMsg, string winErrorCodeInHex)
        {
            return mainMsg + "\n" + Lang.ExceptionView_SystemErrorCodePrefix + " " + winErrorCodeInHex + $"\n{Lang.ExceptionView_InstallerExitCodePrefix} {ExitCodesManager.GetExitCode(Core.Models.Enums.WinExitCodes.ERROR)}.";
        }

        /// <summary>
        /// Asks GeneralHelpers to set up a run-once auto-install for StartOver with the
        /// start-installation mode constant and the "/unsigned" argument, then closes the app with
        /// REBOOT_REQUIRED_BEFORE_SETUP when that setup reports true.
        /// </summary>
        private static async Task ExecuteAutoRebootAsync()
        {
            try
            {
                var autoInstallSet = await GeneralHelpers
                    .ConfigureRunOnceTaskForAutoInstallAsync(DeviceOperationType.StartOver,
                    Utilities.SpecialModeSelector.Modes.Constants.AutoInstallMode_InstallationStage_StartInstallation,
                    new[] { "/unsigned" })
                    .ConfigureAwait(true);

                // Anything but true skips the shutdown and reaches the fallback below.
                if (autoInstallSet==true)
                {
                    Utilities.AppShutdownManager.CloseApp(true, Core.Models.Enums.WinExitCodes.REBOOT_REQUIRED_BEFORE_SETUP, true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so control still reaches the error-stage
                // fallback.
                Core.Utilities.Logging.Logger.Exception(ex, "Something went wrong while executing automatic reboot.");
            }

            //Falback in case of error while setting autoinstall.
            var errorStage = await Task.Run(() =>
            {
                return new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
            }).ConfigureAwait(true);

            // Replaces this screen with an ErrorStageViewModel for InstallationFailed, which was
            // built on a pool thread.
            await MainWindowViewModel.Instance.DisplayStageAsync(errorStage).ConfigureAwait(true);
        }

        private static string ConvertIntErrorToHex(int value)
        {
            // The cast to uint keeps the two's-complement bits, so negative codes print as eight
            // hex digits rather than with a minus sign. Example: 1072 gives 0x00000430 and -1
            // gives 0xFFFFFFFF.
            return string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", (uint)value);
        }

        /// <summary>
        /// A null code selects the generic path; an exception from either path replaces header and
        /// description with the fatal-failure text. Example: an unlisted operation type makes
        /// GetErrorHeader throw, so the fatal text is shown.
        /// </summary>
        private void SetErrorsModel(DeviceOperationType deviceOperationType, int? winApiErrorCode)
        {
            try
            {
                if (winApiErrorCode != null)
                {
                    SetErrorsModelWithWinErrorCode(deviceOperationType, winApiErrorCode.Value);
                }
                else
                {
                    SetErrorsModelWithoutWinErrorCode(deviceOperationType);
                }
            }
            catch (Exception)
            {
                SetFatalFailureModel();
            }
        }

        private void SetErrorsModelWithoutWinErrorCode(DeviceOperationType deviceOperationType)
        {
            try
            {
                SetErrorHeader(deviceOperationType);
                SetErrorDescriptionWithoutWindowsErrorCode(deviceOperationType);
            }
            catch (Exception ex)
            {
                Core.Utilities.Logging.Logger.Exception(ex, "Something went wrong while setting error model without windows error code.");
                // Rethrown after logging so SetErrorsModel can switch to the fatal-failure text.
                throw;
            }
        }

        private void SetErrorsModelWithWinErrorCode(DeviceOperationType deviceOperationType, int winApiErrorCode)
        {
            try
            {
                SetErrorHeader(deviceOperationType);
                SetErrorDescriptionWithWindowsErrorCode(deviceOperationType, winApiErrorCode);
                // Runs last, so if the header or description step throws, the button visibility is
                // not touched.
                SetAutoRebootButtonVisibility(winApiErrorCode);
            }
            catch (Exception ex)
            {
                Core.Utilities.Logging.Logger.Exception(ex, "Something went wrong while setting error model with windows error code.");
                throw;
            }
        }

        private void SetErrorHeader(DeviceOperationType deviceOperationType)
        {
            OperationErrorsHeader = GetErrorHeader(deviceOperationType);
        }

        private void SetErrorDescriptionWithWindowsErrorCode(DeviceOperationType deviceOperationType, int winApiErrorCode)
        {
            // Computed outside the try, so a failure here, such as an unlisted operation type on
            // the fallback path, propagates to SetErrorsModel; only failures in hex conversion or
            // formatting fall back to the message without the system code.
            var mainMsg = GetDescriptionWithErrorDetails(deviceOperationType, winApiErrorCode);
            try
            {
                var errorCodeInHex = ConvertIntErrorToHex(winApiErrorCode);
                OperationDescription = GetDescriptionWithInstallerAndWindowsErrorCode(mainMsg, errorCodeInHex);
            }
            catch (Exception ex)
            {
                Core.Utilities.Logging.Logger.Exception(ex, "Something went wrong while setting error description.");
                OperationDescription = GetDescriptionWithInstallerErrorCode(mainMsg);
            }
        }

        private void SetErrorDescriptionWithoutWindowsErrorCode(DeviceOperationType deviceOperationType)
        {
            var mainMsg = GetDescriptionWithOperationTypeOnly(deviceOperationType);
            // No Windows code exists on this path, so the reboot-with-auto-install button
            // visibility is never set here.
            OperationDescription = GetDescriptionWithInstallerErrorCode(mainMsg);
        }

        private void SetAutoRebootButtonVisibility(int winApiErrorCode)
        {
            IsRebootWithAutoInstallButtonVisible = IsRebootWithAutoInstallButtonNeeded(winApiErrorCode);
        }

        private void SetFatalFailureModel()
        {
            // Overwrites any header a partly finished path already set, so header and description
            // both show the fatal-failure text.
            OperationErrorsHeader = Lang.ExceptionView_FatalfailureHeader;
            OperationDescription = Lang.ExceptionView_FatalFailureDescription;
        }
    }
}
