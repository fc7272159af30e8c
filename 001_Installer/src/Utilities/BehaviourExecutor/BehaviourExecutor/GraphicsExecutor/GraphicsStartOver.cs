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
    /// Defines graphics StartOver(fresh install) behaviour of <see cref="DeviceOperationExecutorBase"/>.
    /// </summary>
    public class GraphicsStartOver : BehaviourBase
    {
        /// <summary>
        /// The same collection goes to the selector, both reboot checks and the final status check.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToStartOver;
        /// <summary>
        /// Built lazily on first access and then cached.
        /// </summary>
        private IDriverSelector? _behaviorDriverSelector;


        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsStartOver"/> class.
        /// </summary>
        /// <param name="devicesToStartOver">What devices to start over(fresh install).</param>
        /// <param name="ct">Cancellation token.</param>
        public GraphicsStartOver(ICollection<DeviceDataBundle> devicesToStartOver, CancellationToken ct)
        {
            // A null collection fails here at construction.
            _devicesToStartOver = devicesToStartOver ?? throw new ArgumentNullException(nameof(devicesToStartOver));
            CancellationToken = ct;
        }


        /// <summary>
        /// This operations are executed right after the operation definition is built.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                // Collection runs before reporting, so the report uses the data just collected.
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
            get
            {
                // The uninstall runs first so the reboot check that follows sees the devices after
                // the drivers are removed.
                yield return UninstallDriversAsync;
                // Between uninstall and install, asks whether the devices need a power-cycle
                // reboot; the success path checks again later with FinalReboot.
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToStartOver, RebootType.BeforeContinuationReboot);
            }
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
            // Runs whether the operations succeeded or failed.
            get { yield return () => ExecutorHelpers.CheckDeviceStatusAfterMainOperationsAsync(_devicesToStartOver); }
        }


        /// <summary>
        /// These operations are executed when the operations(tasks) went well.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                // The order here matters: display settings and Igcc preparation come first, then
                // the reboot check, and the registry writes come last.
                yield return ExecutorHelpers.SetNewDisplaySettingsAsync;
                yield return ExecutorHelpers.PrepareIgccToLaunchAsync;
                // This second reboot check, after install, uses FinalReboot rather than
                // BeforeContinuationReboot.
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToStartOver, RebootType.FinalReboot);
                // DriversToInstall is read when this runs, so the recorded version matches what
                // was actually installed.
                yield return () => ExecutorHelpers.SetInstalledDriverVersionInRegistryAsync(DriversToInstall);
                // Yielded last so OperationResults already includes the reboot check results
                // before the final reboot type is worked out and stored.
                yield return () => ExecutorHelpers.SetFinalRebootTypeInRegistryAsync(OperationResults);
            }
        }


        /// <summary>
        /// If no Intel device needs changes then this operations are executed.
        /// </summary>
        public override IEnumerable<Func<Task>> PostActionsOnFailure
        {
            // A fresh empty list on each read, so StartOver has no failure-only steps.
            get { return new List<Func<Task>>(); }
        }


        /// <summary>
        /// Implementation of invokation of GraphicsStartOverSelector.
        /// </summary>
        protected override IDriverSelector BehaviorDriverSelector
        {
            // GraphicsStartOverSelector is created once and reused after that.
            get { return _behaviorDriverSelector ?? (_behaviorDriverSelector = new GraphicsStartOverSelector(_devicesToStartOver)); }
        }


        /// <summary>
        /// Logging when starting the fresh install of the device.
        /// </summary>
        protected override string StartLogMessage => Lang.FreshDriverInstallGraphics_InstallationStartedMessage;


        /// <summary>
        /// Logging when the fresh install of the device did not success.
        /// </summary>
        protected override string FailLogMessage => Lang.FreshDriverInstallGraphics_FailMessage;


        /// <summary>
        /// Logging when the fresh install of the device went well.
        /// </summary>
        protected override string SuccessLogMessage => Lang.FreshDriverInstallGraphics_SuccessMessage;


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
                    // An empty uninstall list counts as success, so the reboot check and the
                    // install still run; no rescan happens on this path.
                    return ResultHelpers.GeneralSuccessfulResult;
                }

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

                // A Fail result is logged and passed on; it is not thrown.
                if (result.OperationResult == OperationResult.FatalFailure)
                {
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // The rescan comes after removal and before the BeforeContinuationReboot check, so
                // that check sees the current hardware.
                CfgMgr32Api.ScanForHardwareChanges();
                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.Warning("Operation has been canceled while uninstalling graphics drivers.");
                // Rethrown so cancellation ends the run instead of becoming a Fail result.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is swallowed here and becomes the Fail driver result below.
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
                // A fresh install with nothing to install counts as an error; the catch below
                // turns the throw into a Fail result.
                if (DriversToInstall.Count == 0)
                {
                    throw new InvalidOperationException("Cannot install graphics driver(StartOver). DriversToInstall is empty.");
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

                // The rescan comes before the post-actions, so display settings and the status
                // check see the newly installed drivers.
                CfgMgr32Api.ScanForHardwareChanges();
                LogInstallationResultMessage(result);
                return result;
            }
            catch (OperationCanceledException e)
            {
                Logger.Warning("Operation has been canceled while installing graphics drivers.");
                // Rethrown so cancellation stops the rest of the sequence.
                throw;
            }
            catch (Exception e)
            {
                // The exception is logged and the method falls through to the Fail result.
                Logger.Exception(e);
            }

            // if an exception occurs then return Fail
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure);
        }
    }
}
