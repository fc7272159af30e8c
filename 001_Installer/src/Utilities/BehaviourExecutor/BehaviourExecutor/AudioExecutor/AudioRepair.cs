/*
 * Repairs audio drivers for a caller-supplied device set by plugging audio-specific steps into the
 * step sequences that BehaviourBase exposes. The steps are the inherited pre-actions, a cleanup
 * step that uninstalls drivers and a main step that installs drivers, with no post-actions. The
 * two audio steps work on the inherited DriversToUninstall and DriversToInstall lists. Each step
 * hands its list to an InstallerExecutionManager with the matching audio definition and then
 * triggers a hardware rescan. A lazily created AudioRepairSelector, built from the same device
 * collection, serves as the driver selector. Cancellation propagates to the caller, while other
 * exceptions become FatalFailure results.
 */
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.AudioDriverSelector;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor
{
    /// <summary>
    /// Supplies only step delegates, messages and a selector; it does not itself choose which
    /// sequence runs when.
    /// </summary>
    public class AudioRepair : BehaviourBase
    {
        #region Fields

        /// <summary>
        /// Never null after construction, and it is the same collection the selector is built from.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToRepair;
        /// <summary>
        /// Backing field for BehaviorDriverSelector; it stays null until that property is first
        /// read.
        /// </summary>
        private IDriverSelector _behaviorDriverSelector;
        #endregion

        #region Constructor  

        public AudioRepair(ICollection<DeviceDataBundle> devicesToRepair, CancellationToken ct)
        {
            // A null collection fails here, at construction, instead of later inside the selector.
            _devicesToRepair = devicesToRepair ?? throw new ArgumentNullException(nameof(devicesToRepair));
            // Stored on the inherited property so that both execution managers created below
            // receive this same token.
            CancellationToken = ct;
        }

        #endregion
        #region Properties

        /// <summary>
        /// An iterator, so each enumeration yields these three inherited steps again, in this fixed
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
        /// Uninstall is the only cleanup step here, whereas the start-over flow adds a reboot check
        /// after it.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations
        {
            get
            {
                yield return UninstallDriversAsync;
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
        /// Each post-action property builds a new empty list on every read, so repair adds no work
        /// after the main step.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted
        {
            get
            {
                return new List<Func<Task<IOperationResult>>>();
            }
        }

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                return new List<Func<Task<IOperationResult>>>();
            }
        }

        public override IEnumerable<Func<Task>> PostActionsOnFailure
        {
            get
            {
                return new List<Func<Task>>();
            }
        }

        /// <summary>
        /// The null-coalescing assignment creates the selector on first access and reuses it on
        /// every later read.
        /// </summary>
        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ??= new AudioRepairSelector(_devicesToRepair);

        protected override string StartLogMessage => Lang.DriverRepairAudio_HasStartedMessage;
        protected override string FailLogMessage => Lang.DriverRepairAudio_FailMessage;
        protected override string SuccessLogMessage => Lang.DriverRepairAudio_SuccessMessage;

        #endregion

        #region Methods

        #region Helpers

        /// <summary>
        /// An empty uninstall list counts as success at once, with no status notification, manager
        /// call or rescan.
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

                // Removal runs without post-execution verification, unlike the install step, and
                // the definition is built from the same list passed as operation data.
                var result = await new InstallerExecutionManager(new InstallerExecutionInfo
                {
                    DriverOperationType = DriverOperationType.Uninstallation,
                    DriverOperationData = DriversToUninstall,
                    OperationsDefinition = Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition.AudioUninstallDefinition.CreateInstance(DriversToUninstall),
                    VerifyOperationsAfterExecution = false
                }, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // A fatal result is only logged here; it is still returned unchanged, and the
                // rescan below still runs.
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
                // This catch must stay ahead of the general one so that cancellation is rethrown
                // instead of being turned into a FatalFailure result.
                Logger.Warning("Operation has been canceled while uninstalling audio drivers.");
                throw;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached only after a non-cancellation exception, and the rescan is skipped on that
            // path.
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0);
        }

        private async Task<IOperationResult> InstallDriversAsync()
        {
            try
            {
                // The throw is caught by the general handler below, so an empty install list gives
                // the caller a FatalFailure result, not an exception.
                if (DriversToInstall.Count == 0)
                {
                    throw new InvalidOperationException("Cannot install audio driver(Repair). DriversToInstall is empty.");
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.InstallingNewAudioDriver);

                // Requests verification after execution, the opposite setting from the uninstall
                // step.
                var instalationResult = await new InstallerExecutionManager(new InstallerExecutionInfo()
                {
                    DriverOperationType = DriverOperationType.Installation,
                    DriverOperationData = DriversToInstall,
                    OperationsDefinition = Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition.AudioInstallDefinition.CreateInstance(DriversToInstall),
                    VerifyOperationsAfterExecution = true,
                }, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                CfgMgr32Api.ScanForHardwareChanges();
                // Runs after the rescan and logs the result exactly as the manager returned it.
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

            // Reached after any non-cancellation exception, including the empty-list case; this is
            // a general result, not the driver result that the uninstall step builds.
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }
        #endregion
        #endregion
    }
}
