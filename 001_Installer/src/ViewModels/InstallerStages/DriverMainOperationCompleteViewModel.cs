/*
 * Completion screen for a finished driver operation. The constructor stores the operation type,
 * builds an OperationCompleteModel whose reboot flag merges the caller's value with the parsed
 * command-line switches, creates the commands, then picks the header from the operation type and
 * throws for unsupported types. Properties read and write through that model and raise
 * PropertyChanged; the close command forwards the operation type and current reboot flag to
 * MainWindowViewModel.CloseWhenCompleteAsync.
 */
using Installer.Core.Models.Enums;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Installer.Helpers;

namespace Installer.ViewModels.InstallerStages
{
    /// <summary>
    /// The stage is displayed after the successful install/uninstall process is completed.
    /// </summary>
    public class DriverMainOperationCompleteViewModel : BaseViewModel
    {
        private readonly OperationCompleteModel _driverMainOperationCompleteModel;

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.Done;

        public DeviceOperationType DeviceOperationType { get; }

        public DriverMainOperationCompleteViewModel(DeviceOperationType deviceOperationType, bool rebootRequired)
        {
            DeviceOperationType = deviceOperationType;

            // A reboot is required when the caller says so or the parsed switches ask for it, and
            // a null ParsedSwitches falls back to true. Example: rebootRequired false with no
            // parsed switches gives true; false with switches whose RebootRequired is false gives
            // false.
            _driverMainOperationCompleteModel = new OperationCompleteModel() { IsRebootRequired = rebootRequired || (SingletonBase<Utilities.CommandLineArgsParser.ArgsParserUtility>.Instance.ParsedSwitches?.RebootRequired ?? true) };
            InitializeCommands();
            SetCompleteModelText(deviceOperationType);
        }

        #region Properties

        public IRelayCommand RebootCmd { get; private set; }

        public IAsyncCommand CloseWhenCompleteCmd { get; private set; }

        public IAsyncCommand<object> OpenLinkInBrowserUninstallCompleteCmd { get; private set; }

        public string OperationCompleteHeader
        {
            get
            {
                return _driverMainOperationCompleteModel.OperationCompleteHeader ?? string.Empty;
            }
            set
            {
                _driverMainOperationCompleteModel.OperationCompleteHeader = value;
                OnPropertyChanged(nameof(OperationCompleteHeader));
            }
        }

        public bool IsRebootRequired
        {
            get
            {
                return _driverMainOperationCompleteModel.IsRebootRequired;
            }
            set
            {
                _driverMainOperationCompleteModel.IsRebootRequired = value;
                OnPropertyChanged(nameof(IsRebootRequired));
            }
        }

        public bool IsIntelDownloadCenterVisible
        {
            get
            {
                return _driverMainOperationCompleteModel.IsIntelDownloadCenterVisible;
            }
            set
            {
                _driverMainOperationCompleteModel.IsIntelDownloadCenterVisible = value;
                OnPropertyChanged(nameof(IsIntelDownloadCenterVisible));
            }
        }
        #endregion

        #region Command methods

        /// <summary>
        /// The command parameter, whatever object it is, is passed unchanged to
        /// GeneralHelpers.OpenLinkInBrowser on a pool thread.
        /// </summary>
        private static Task OpenLinkInBrowserAfterUninstallAsync(object obj)
        {
            return Task.Run(() => GeneralHelpers.OpenLinkInBrowser(obj));
        }

        #endregion Command methods

        // Methods assigned to reboot button on operation complete view
        private static void Reboot()
        {
            // Exits through AppShutdownManager with the SUCCESS code and both boolean flags set to
            // true.
            Utilities.AppShutdownManager.CloseApp(true, Core.Models.Enums.WinExitCodes.SUCCESS, true);
        }

        /// <summary>
        /// Initializes the operations complete view commands.
        /// </summary>
        private void InitializeCommands()
        {
            RebootCmd = new RelayCommand(Reboot);
            // The lambda reads IsRebootRequired when the command runs, not when it is created, so
            // later changes to that property are used.
            CloseWhenCompleteCmd = new AsyncCommand(() => MainWindowViewModel.CloseWhenCompleteAsync(DeviceOperationType, IsRebootRequired));
            OpenLinkInBrowserUninstallCompleteCmd = new AsyncCommand<object>(OpenLinkInBrowserAfterUninstallAsync);
        }

        // Set and configure proper text to be displayed after installation/uninstallation process is completed
        private void SetCompleteModelText(DeviceOperationType deviceOperationType)
        {
            // Only Uninstallation also turns on the download-center flag; Repair, StartOver and
            // Update set just a header, with StartOver and Update sharing the install header. Any
            // other value throws InvalidEnumArgumentException, which escapes the constructor.
            switch (deviceOperationType)
            {
                case DeviceOperationType.Uninstallation:
                    {
                        OperationCompleteHeader = Core.Resources.Languages.Lang.UninstallCompleteView_Header;
                        IsIntelDownloadCenterVisible = true;
                        return;
                    }
                case DeviceOperationType.Repair:
                    {
                        OperationCompleteHeader = Core.Resources.Languages.Lang.RepairCompleteView_CompleteHeader;
                        return;
                    }
                case DeviceOperationType.StartOver:
                case DeviceOperationType.Update:
                    {
                        OperationCompleteHeader = Core.Resources.Languages.Lang.InstallCompleteView_Header;
                        return;
                    }
                default:
                    throw new InvalidEnumArgumentException("The type of device operation is unimplemented.");
            }
        }
    }
}
