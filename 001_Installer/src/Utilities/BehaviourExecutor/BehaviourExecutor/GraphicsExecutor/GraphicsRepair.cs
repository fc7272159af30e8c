using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions.DisplayDevicesDefinition;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.GraphicsDriverSelector;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor
{
    /// <summary>
    /// Defines graphics behaviour Repair of <see cref="DeviceOperationExecutorBase"/>.
    /// </summary>
    public class GraphicsRepair : BehaviourBase
    {
        /// <summary>
        /// Passed to the selector and to the device status check; the constructor rejects null, so
        /// later code never has to check it.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToRepair;
        /// <summary>
        /// Created on first access of BehaviorDriverSelector and reused after that, so every later
        /// read gets the same selector instance.
        /// </summary>
        private IDriverSelector? _behaviorDriverSelector;


        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsRepair"/> class.
        /// </summary>
        /// <param name="devicesToRepair">What devices to repair.</param>
        /// <param name="ct">Cancellation token.</param>
        public GraphicsRepair(ICollection<DeviceDataBundle> devicesToRepair, CancellationToken ct)
        {
            // A null collection fails here rather than later inside the selector or the status
            // check.
            _devicesToRepair = devicesToRepair ?? throw new ArgumentNullException(nameof(devicesToRepair));
            CancellationToken = ct;
        }


        /// <summary>
        /// This operations are executed right after the operation definition is built.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                // Yielded lazily in this order: pre-actions run first, then driver data is
                // collected, and only then is it reported, so the report sees the collected data.
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                yield return ReportInfoAboutDriversAsync;
            }
        }


        /// <summary>
        /// This operation are executed after the definition is built. The most common operations is uninstalling drivers.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations
        {
            get { yield return UninstallDriversAsync; }
        }


        /// <summary>
        /// These are the most common operations(tasks) which installers performs - like installation of driver.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get { yield return InstallDriversAsync; }
        }


        /// <summary>
        /// These are the last operation which are need to be executed - always executed!
        /// The most common operations is verifying the devices status.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted
        {
            // The lambda reads _devicesToRepair when it is invoked, not when the sequence is
            // built, so the status check covers the same devices given to the selector.
            get { yield return () => ExecutorHelpers.CheckDeviceStatusAfterMainOperationsAsync(_devicesToRepair); }
        }


        /// <summary>
        /// Generic Intel installer usually does not have any post-actions. We have to verify whether operations(tasks) went well.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            // A fresh empty list on each read, so Repair has no success-only steps.
            get { return new List<Func<Task<IOperationResult>>>(); }
        }


        /// <summary>
        /// If no Intel device needs changes then this operations are executed.
        /// </summary>
        public override IEnumerable<Func<Task>> PostActionsOnFailure
        {
            get { return new List<Func<Task>>(); }
        }


        /// <summary>
        /// Implementation of invokation of GraphicsRepairSelector.
        /// </summary>
        protected override IDriverSelector BehaviorDriverSelector
        {
            // The ??= pattern builds GraphicsRepairSelector once; the devices it holds are the
            // ones passed to the constructor.
            get { return _behaviorDriverSelector ?? (_behaviorDriverSelector = new GraphicsRepairSelector(_devicesToRepair)); }
        }


        /// <summary>
        /// Logging when starting to repair the device.
        /// </summary>
        protected override string StartLogMessage => Lang.DriverRepairGraphics_HasStartedMessage;


        /// <summary>
        /// Logging when repairing the device did not success.
        /// </summary>
        protected override string FailLogMessage => Lang.DriverRepairGraphics_FailMessage;


        /// <summary>
        /// Logging when repairing the device went well.
        /// </summary>
        protected override string SuccessLogMessage => Lang.DriverRepairGraphics_SuccessMessage;


        /// <summary>
        /// Uninstall the graphics drivers.
        /// </summary>
        /// <returns>Result of performed operation.</returns>
        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                // possible situation: Gfx box is the latest and Igcc does not need uninstallation
                if (DriversToUninstall.Count == 0)
                {
                    // Having nothing to remove counts as success, so the install step still runs;
                    // no status is sent and no hardware rescan happens on this path.
                    return ResultHelpers.GeneralSuccessfulResult;
                }

                // Observers are told about the uninstall only when there really is something to
                // remove.
                Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.NotifyObservers(InstallationStatus.UninstallingGraphicsDriver);

                // create instance of uninstaller for Intel devices
                var result = await new InstallerExecutionManager(
                    driverOperationInfo: new InstallerExecutionInfo
                    {
                        DriverOperationType = DriverOperationType.Uninstallation,
                        DriverOperationData = DriversToUninstall,
                        OperationsDefinition = GfxUninstallDefinition.CreateInstance(DriversToUninstall),
                        VerifyOperationsAfterExecution = false
                    },
                    ct: CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // A failed uninstall is logged but still returned as it is, so the caller decides
                // whether to go on; the rescan below runs either way.
                if (result.OperationResult == OperationResult.FatalFailure)
                {
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // The rescan comes after the uninstall so the device list reflects the removed
                // drivers before the install step starts.
                CfgMgr32Api.ScanForHardwareChanges();
                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.Warning("Operation has been canceled while uninstalling graphics drivers.");
                // Cancellation is logged and then rethrown, unlike other exceptions, so it stops
                // the whole sequence instead of becoming a Fail result.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is swallowed here and turned into the Fail driver result
                // below.
                Logger.Exception(e);
            }

            // if an exception occurs return Fail
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure);
        }


        /// <summary>
        /// Install new Graphics drivers.
        /// </summary>
        /// <returns>Result of performed operation.</returns>
        private async Task<IOperationResult> InstallDriversAsync()
        {
            try
            {
                // An empty install list is an error here, unlike an empty uninstall list; the
                // throw is caught below and becomes a Fail result.
                if (DriversToInstall.Count == 0)
                {
                    throw new InvalidOperationException("Cannot install graphics driver(Repair). DriversToInstall is empty.");
                }

                Core.Utilities.SingletonBase<InstallationStatusInformer>.Instance.NotifyObservers(InstallationStatus.InstallingNewGraphicsDriver);
                var result = await new InstallerExecutionManager(
                    driverOperationInfo: new InstallerExecutionInfo
                    {
                        DriverOperationType = DriverOperationType.Installation,
                        DriverOperationData = DriversToInstall,
                        OperationsDefinition = GfxInstallDefinition.CreateInstance(DriversToInstall),
                        VerifyOperationsAfterExecution = true
                    },
                    ct: CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // The rescan happens before the result is logged, so the devices re-enumerate with
                // the new drivers before the always-run status check.
                CfgMgr32Api.ScanForHardwareChanges();
                LogInstallationResultMessage(result);
                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.Warning("Operation has been canceled while installing graphics drivers.");
                // Rethrown so cancellation is not hidden as an ordinary Fail result.
                throw;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            // if an exception occurs then return Fail
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }
    }
}
