/*
 * Decides whether the installer should go to its uninstall stage or stop with a driver-not-found
 * result. Only bundles that have both an INF in use and a matching installer INF count as
 * uninstallable. In silent mode the checker sets only an exit code, based on that count. In UI
 * mode it proceeds only when the uninstall switch is set or every such installed driver compares
 * equal to the installer's. It then picks one bundle per installed INF path and sets either the
 * uninstall stage view model with a null exit code or the not-found error.
 */
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models.StageHelpers;
using Installer.Utilities.CommandLineArgsParser;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection
{
    public class UninstallationPreparationChecker : IPreInstallUiModeChecker, IPreInstallSilentModeChecker
    {
        private readonly ICollection<DeviceDataBundle> _devicesToCheck;

        public UninstallationPreparationChecker(ICollection<DeviceDataBundle> devicesToCheck)
        {
            _devicesToCheck = devicesToCheck ?? throw new ArgumentNullException(nameof(devicesToCheck));
        }


        public string UiStatusBarMessage => Lang.CheckingDriverStep_PreparingInstallerDriverMsg;
        /// <summary>
        /// Not only failures land here: a successful UI check stores the uninstall stage view
        /// model, and the property stays null when no uninstall is needed.
        /// </summary>
        public BaseViewModel? ViewModelOnFailure { get; private set; }
        public WinExitCodes? ExitCodeOnFailure { get; private set; }


        public Task StartCheckingInSilentAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    var uninstallableDevices = GetUninstallableDevicesSupportedByDriver();
                    // The silent path does not consult the uninstall switch or compare driver
                    // versions; it only requires at least one uninstallable device.
                    SetExitCodeOnFailureWhenDevicesCountIsZero(uninstallableDevices);
                }
                catch (Exception e)
                {
                    ExitCodeOnFailure = WinExitCodes.ERROR;
                    Logger.Exception(e, "Something went wrong while checking possibility of uninstallation in silent mode.");
                }
            });
        }

        public Task StartCheckingWithUIAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    // || stops at the switch, so the version comparison runs only when the switch
                    // is not set. When both are false, neither property is changed.
                    if (IsUninstallNeededDependedOnUninstallSwitch() || IsUninstallNeededComparingInstalledAndInstallerDriver())
                    {
                        var uninstallableDevices = GetUninstallableDevicesSupportedByDriver();
                        var uninstallableWithDistinctDriverTypes = GetBundlesWithDistinctDriverToUninstall(uninstallableDevices);
                        var devicesToUninstall = GetSelectableDevicesToUninstall(uninstallableWithDistinctDriverTypes);
                        SetExitCodeAndViewModelOnFailureWhenDevicesCountIsZero(devicesToUninstall);
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(e, "Something went wrong while checking possible of start the uninstallation for UI.");
                    // Any exception in the decision or list building yields the general error exit
                    // code and view.
                    SetFatalErrorForExitCodeAndViewModel();
                }
            });
        }


        private static bool IsUninstallNeededDependedOnUninstallSwitch()
        {
            return ArgsParserUtility.Instance.ParsedSwitches.Uninstall;
        }

        private static ICollection<DeviceToUninstall> GetSelectableDevicesToUninstall(IEnumerable<DeviceDataBundle> uninstallableDevices)
        {
            // Every device starts selected in the uninstall list.
            return uninstallableDevices.Select(dev => new DeviceToUninstall(dev) { IsSelected = true }).ToList();
        }

        private static IEnumerable<DeviceDataBundle> GetBundlesWithDistinctDriverToUninstall(IEnumerable<DeviceDataBundle> uninstallableDevices)
        {
            // For example, three bundles where two use the same INF path and one uses another
            // yield two entries, one per driver to uninstall.
            return uninstallableDevices.GroupBy(dev => dev?.InfUsedByDevice?.InfFilePath)
                                       .Where(group => group is not null)
                                       .Select(g => g.First());
        }

        /// <summary>
        /// InfVersionComparer must return 0 for each bundle's installed and matching INF. The
        /// null-forgiving operators rely on callers passing only bundles where both are set.
        /// </summary>
        private static bool AreAllDriversTheSame(ICollection<DeviceDataBundle> devicesToCheck)
        {
            // This method assumes that given sequence is not empty.
            return devicesToCheck.All(dev => new Core.Models.InfReader.InfFiles.InfVersionComparer().Compare(
                                                 dev.InfUsedByDevice!, dev.MatchingInstallerInf!) == 0);
        }

        private ICollection<DeviceDataBundle> GetUninstallableDevices()
        {
            return _devicesToCheck.Where(d => d.InfUsedByDevice is not null).ToList();
        }

        private ICollection<DeviceDataBundle> GetUninstallableDevicesSupportedByDriver()
        {
            return GetUninstallableDevices().Where(d => d.MatchingInstallerInf is not null).ToList();
        }

        private void SetExitCodeOnFailureWhenDevicesCountIsZero(ICollection<DeviceDataBundle> uninstallableDevices)
        {
            if (uninstallableDevices.Count is 0)
            {
                ExitCodeOnFailure = WinExitCodes.DRIVER_FILE_NOT_FOUND;
                return;
            }
            // Reset to null when devices exist, so a previous failure code on this instance is
            // cleared.
            ExitCodeOnFailure = null;
        }

        private void SetExitCodeAndViewModelOnFailureWhenDevicesCountIsZero(ICollection<DeviceToUninstall> devicesToUninstall)
        {
            if (devicesToUninstall.Count is 0)
            {
                SetDriverNotFoundForExitCodeAndViewModel();
            }
            else
            {
                SetStandardUninstallForExitCodeAndViewModel(devicesToUninstall);
            }
        }

        private bool IsUninstallNeededComparingInstalledAndInstallerDriver()
        {
            var uninstallableDevices = GetUninstallableDevicesSupportedByDriver();
            // All returns true for an empty sequence, so without this guard zero devices would
            // count as identical drivers and lead to the not-found error.
            if (uninstallableDevices.Count is 0)
            {
                return false;
            }
            return AreAllDriversTheSame(uninstallableDevices);
        }

        private void SetFatalErrorForExitCodeAndViewModel()
        {
            ExitCodeOnFailure = WinExitCodes.ERROR;
            ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
        }

        private void SetDriverNotFoundForExitCodeAndViewModel()
        {
            ExitCodeOnFailure = WinExitCodes.DRIVER_FILE_NOT_FOUND;
            ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.NoDriverToUninstallFound);
        }

        private void SetStandardUninstallForExitCodeAndViewModel(ICollection<DeviceToUninstall> devicesToUninstall)
        {
            ExitCodeOnFailure = null;
            // The uninstall stage view model gets the selectable devices, and a null exit code
            // means the check itself did not fail.
            ViewModelOnFailure = new UninstallStageViewModel(devicesToUninstall);
        }
    }
}
