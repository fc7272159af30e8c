/*
 * Runs a fresh audio driver installation for a caller-supplied device set through the step
 * sequences that BehaviourBase exposes. After the inherited pre-actions, it uninstalls existing
 * drivers, checks for a reboot before continuing and then installs new drivers. On success it sets
 * new display settings, calls PrepareIgccToLaunchAsync and checks for a final reboot. The
 * uninstall and install steps hand the inherited DriversToUninstall and DriversToInstall lists to
 * an InstallerExecutionManager with the matching audio definition and rescan hardware afterwards.
 * The device collection feeds both the lazily built AudioStartOverSelector and both reboot checks.
 * Cancellation reaches the caller, while other exceptions become FatalFailure results.
 */
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.AudioDriverSelector;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor
{
    /// <summary>
    /// It differs from the repair flow only in its extra reboot and success steps, its selector and
    /// its messages.
    /// </summary>
    public class AudioStartOver : BehaviourBase
    {
        #region Fields

        /// <summary>
        /// Shared by the selector and both reboot-check lambdas, and never null once the
        /// constructor returns.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToStartOver;
        /// <summary>
        /// Stays null until BehaviorDriverSelector is first read, then holds the single selector
        /// instance.
        /// </summary>
        private IDriverSelector _behaviorDriverSelector;
        #endregion

        #region Constructor

        public AudioStartOver(ICollection<DeviceDataBundle> devicesToStartOver, CancellationToken ct)
        {
            // Rejects null here so that neither the selector nor the reboot checks ever see a
            // missing collection.
            _devicesToStartOver = devicesToStartOver ?? throw new ArgumentNullException(nameof(devicesToStartOver));
            // Kept on the inherited property and passed to every InstallerExecutionManager this
            // class creates.
            CancellationToken = ct;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each enumeration of this iterator yields the same three inherited steps, always in this
        /// order.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                yield return ReportInfoAboutDriversAsync;
            }
        }

        /// <summary>
        /// Removal comes first in this sequence, so the reboot check below sees the state left
        /// after uninstalling.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations
        {
            get
            {
                yield return UninstallDriversAsync;
                // The lambda defers the call, so the check only runs when this step is invoked,
                // not when the sequence is enumerated.
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToStartOver, RebootType.BeforeContinuationReboot);
            }
        }

        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get
            {
                yield return InstallDriversAsync;
            }
        }

        /// <summary>
        /// A new empty list on each read, so no step is added regardless of outcome.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted
        {
            get
            {
                return new List<Func<Task<IOperationResult>>>();
            }
        }

        /// <summary>
        /// These three steps are yielded in order, and the final reboot check comes last, after the
        /// display and launch preparation.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                yield return ExecutorHelpers.SetNewDisplaySettingsAsync;
                yield return ExecutorHelpers.PrepareIgccToLaunchAsync;
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToStartOver, RebootType.FinalReboot);
            }
        }

        /// <summary>
        /// A new empty list on every read, so a failed start-over adds no extra recovery work.
        /// </summary>
        public override IEnumerable<Func<Task>> PostActionsOnFailure
        {
            get
            {
                return new List<Func<Task>>();
            }
        }

        /// <summary>
        /// Built on first access from the constructor's collection, then reused for the object's
        /// lifetime.
        /// </summary>
        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ??= new AudioStartOverSelector(_devicesToStartOver);

        protected override string StartLogMessage => Lang.FreshDriverInstallAudio_InstallationStartedMessage;
        protected override string FailLogMessage => Lang.FreshDriverInstallAudio_FailMessage;
        protected override string SuccessLogMessage => Lang.FreshDriverInstallAudio_SuccessMessage;
        #endregion

        #region Methods

        #region Helpers

        /// <summary>
        /// Nothing to remove means an immediate success, skipping the status notification, the
        /// manager and the rescan.
        /// </summary>
        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                if (DriversToUninstall.Count == 0)
                {
                    return ResultHelpers.GeneralSuccessfulResult;
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.UninstallingAudioDriver);

                // The uninstall definition and the operation data both come from
                // DriversToUninstall, and verification is turned off for removal.
                var result = await new InstallerExecutionManager(new InstallerExecutionInfo
                {
                    DriverOperationType = DriverOperationType.Uninstallation,
                    DriverOperationData = DriversToUninstall,
                    OperationsDefinition = Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition.AudioUninstallDefinition.CreateInstance(DriversToUninstall),
                    VerifyOperationsAfterExecution = false
                }, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // Fatal failure is logged but not converted; the result goes back to the caller as
                // is, after the rescan.
                if (result.OperationResult == OperationResult.FatalFailure)
                {
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                CfgMgr32Api.ScanForHardwareChanges();

                return result;
            }
            catch (OperationCanceledException)
            {
                // Placed before the general catch so that cancellation escapes as an exception
                // rather than becoming a FatalFailure result.
                Logger.Warning("Operation has been canceled while uninstalling audio drivers.");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Only a swallowed non-cancellation exception leads here, and in that case no rescan
            // was performed.
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0);
        }

        private async Task<IOperationResult> InstallDriversAsync()
        {
            try
            {
                // The general catch absorbs this throw, so an empty install list shows up as a
                // FatalFailure result.
                if (DriversToInstall.Count == 0)
                {
                    throw new InvalidOperationException("Cannot install audio driver(StartOver). DriversToInstall is empty.");
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.InstallingNewAudioDriver);

                // Install runs with verification after execution enabled, unlike the uninstall
                // step above.
                var instalationResult = await new InstallerExecutionManager(new InstallerExecutionInfo()
                {
                    DriverOperationType = DriverOperationType.Installation,
                    DriverOperationData = DriversToInstall,
                    OperationsDefinition = Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition.AudioInstallDefinition.CreateInstance(DriversToInstall),
                    VerifyOperationsAfterExecution = true,
                }, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // The hardware rescan runs before the result is logged, and only on the path where
                // the manager returned normally.
                CfgMgr32Api.ScanForHardwareChanges();
                LogInstallationResultMessage(instalationResult);

                return instalationResult;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while installing audio drivers.");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Covers every swallowed exception, including an empty DriversToInstall, and returns a
            // general result instead of the driver result the uninstall step returns.
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }

        #endregion

        #endregion  
    }
}
