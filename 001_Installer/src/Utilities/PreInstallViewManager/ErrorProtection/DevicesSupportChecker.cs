/*
 * Checks on a background task whether any of the given device bundles has a matching installer
 * INF. When none does, or the check throws, it records an exit code and an error view model.
 * Silent and UI modes run the same check. Callers read ExitCodeOnFailure and ViewModelOnFailure
 * after awaiting the task, and both stay null when the check passes.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection
{
    public class DevicesSupportChecker : IPreInstallUiModeChecker, IPreInstallSilentModeChecker
    {
        private readonly ICollection<DeviceDataBundle> _devicesToCheck = null;

        public DevicesSupportChecker(ICollection<DeviceDataBundle> devicesToCheck)
        {
            _devicesToCheck = devicesToCheck ?? throw new ArgumentNullException(nameof(devicesToCheck));
        }

        #region PREINSTALLATION CHECK INTERFACE IMPLEMENTATION


        public string UiStatusBarMessage => Lang.CheckingDriverStep_SearchingSupportedDevicesMsg;

        public BaseViewModel ViewModelOnFailure { get; private set; } = null;

        public WinExitCodes? ExitCodeOnFailure { get; private set; } = null;

        /// <summary>
        /// Silent mode reuses the UI check unchanged; nothing in the check itself touches the UI.
        /// </summary>
        public Task StartCheckingInSilentAsync() => StartCheckingWithUIAsync();

        public Task StartCheckingWithUIAsync()
            => Task.Run(() =>
            {
                try
                {
                    // An empty collection also takes the failure branch, because All returns true
                    // when there are no elements.
                    if (_devicesToCheck.All(static d => d.MatchingInstallerInf is null) || _devicesToCheck.Count == 0)
                        LogAndSetExitCodeAndViewModelOnCheckerFailure();
                }
                catch (Exception ex)
                {
                    // Any exception ends here with the generic installation-failed view, including
                    // the one thrown when a bundle in the collection is null.
                    LogAndSetExitCodeAndViewModelOnFatalFailure(ex);
                }
            });

        #endregion

        #region ACTIONS DURING FAILURES

        private void LogAndSetExitCodeAndViewModelOnFatalFailure(Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while checking devices support.");

            ExitCodeOnFailure = WinExitCodes.ERROR;
            ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
        }

        private void LogAndSetExitCodeAndViewModelOnCheckerFailure()
        {
            Logger.Error("Could not find driver file.");

            ExitCodeOnFailure = WinExitCodes.DRIVER_FILE_NOT_FOUND;
            ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.NoDriverToInstallFound);
        }
        #endregion
    }
}
