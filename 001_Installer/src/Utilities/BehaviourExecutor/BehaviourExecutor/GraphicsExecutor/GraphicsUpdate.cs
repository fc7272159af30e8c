/*
 * Updates graphics drivers on a set of devices as a BehaviourBase behaviour built from step lists.
 * The pre-action steps prepare, collect and report the driver selection made by a
 * GraphicsUpdateSelector, created on first use over the constructor's device collection. The
 * clean-up list removes DriversToUninstall, treating an empty list as success, and then checks for
 * a BeforeContinuationReboot. The main list installs DriversToInstall with verification after
 * execution turned on. The always-run list checks device status and records the final result, and
 * the success list sets display settings, prepares Igcc, checks for a final reboot, records
 * version and reboot type, and installs extra components, in that order.
 */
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
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor
{
    public class GraphicsUpdate : BehaviourBase
    {
        #region Private Fields

        /// <summary>
        /// This same collection reference feeds the selector, both reboot checks and the
        /// post-install status check.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToUpdate;

        /// <summary>
        /// Null until BehaviorDriverSelector is first read, then holds the one selector reused on
        /// later reads.
        /// </summary>
        private IDriverSelector? _behaviorDriverSelector;

        #endregion Private Fields

        #region Public Constructors

        public GraphicsUpdate(ICollection<DeviceDataBundle> devicesToUpdate, CancellationToken ct)
        {
            // A null collection fails here with ArgumentNullException before any step can use it.
            _devicesToUpdate = devicesToUpdate ?? throw new ArgumentNullException(nameof(devicesToUpdate));
            // Kept on the base property; every InstallerExecutionManager this class creates
            // receives this token.
            CancellationToken = ct;
        }

        #endregion Public Constructors

        #region Pre Actions

        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                // ReportInfoAboutDriversAsync is not overridden in this class, so the inherited
                // version is used.
                yield return ReportInfoAboutDriversAsync;
            }
        }

        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ?? (_behaviorDriverSelector = new GraphicsUpdateSelector(_devicesToUpdate));

        protected override string StartLogMessage => Lang.DriverUpdateGraphics_HasStartedMessage;

        protected override string FailLogMessage => Lang.DriverUpdateGraphics_FailMessage;

        protected override string SuccessLogMessage => Lang.DriverUpdateGraphics_SuccessMessage;

        #endregion Pre Actions

        #region Clean Up Operations

        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations
        {
            get
            {
                // Removal is yielded first, then a BeforeContinuationReboot check over the devices
                // being updated.
                yield return UninstallDriversAsync;
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToUpdate, RebootType.BeforeContinuationReboot);
            }
        }

        #endregion Clean Up Operations

        #region Main Operations

        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get
            {
                // The only main step; an empty install selection makes it fail rather than
                // succeed.
                yield return InstallDriversAsync;
            }
        }

        #endregion Main Operations

        #region Post Actions Always Executed

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted
        {
            get
            {
                // OperationResults is read when each lambda runs, not when this list is
                // enumerated.
                yield return () => ExecutorHelpers.CheckDeviceStatusAfterMainOperationsAsync(_devicesToUpdate);
                yield return () => ExecutorHelpers.SetFinalResultInRegistryAsync(OperationResults);
            }
        }

        #endregion Post Actions Always Executed

        #region Post Actions On Success

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                // The two registry writes are yielded after the final reboot check, and extra
                // components come last.
                yield return ExecutorHelpers.SetNewDisplaySettingsAsync;
                yield return ExecutorHelpers.PrepareIgccToLaunchAsync;
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToUpdate, RebootType.FinalReboot);
                // DriversToInstall is read at invocation, so the version written matches the
                // selection in place when this step runs.
                yield return () => ExecutorHelpers.SetInstalledDriverVersionInRegistryAsync(DriversToInstall);
                yield return () => ExecutorHelpers.SetFinalRebootTypeInRegistryAsync(OperationResults);
                // Extra components are installed through the shared singleton instance.
                yield return SingletonBase<ExtrasInstallationUtility>.Instance.InstallExtraComponentsAsync;
            }
        }

        #endregion Post Actions On Success

        #region Post Actions On Failure

        public override IEnumerable<Func<Task>> PostActionsOnFailure => new List<Func<Task>>();

        #endregion Post Actions On Failure

        #region Private Methods

        /// <summary>
        /// Uninstall graphics drivers from installed devices
        /// </summary>

        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                // Unlike the install step and GraphicsUninstall's main step, an empty removal list
                // is not an error: it returns the general success result and skips the rescan.
                if (DriversToUninstall.Count == 0)
                {
                    return ResultHelpers.GeneralSuccessfulResult;
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.UninstallingGraphicsDriver);

                // Verification after execution is off for this removal request but on for the
                // install request below.
                var executionInfo = new InstallerExecutionInfo
                {
                    DriverOperationType = DriverOperationType.Uninstallation,
                    DriverOperationData = DriversToUninstall,
                    OperationsDefinition = GfxUninstallDefinition.CreateInstance(DriversToUninstall),
                    VerifyOperationsAfterExecution = false
                };

                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // Only FatalFailure is logged as a failure here; a reboot request on its own is
                // not.
                if (result.OperationResult == OperationResult.FatalFailure)
                {
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // Runs after every returned result but is skipped when execution throws.
                CfgMgr32Api.ScanForHardwareChanges();

                return result;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while uninstalling graphics drivers.");
                throw;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                // Built with GetDriverResult and a trailing 0, while the install step's failure
                // uses GetGeneralResult.
                return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0);
            }
        }

        /// <summary>
        /// Install graphics drivers on devices
        /// </summary>

        private async Task<IOperationResult> InstallDriversAsync()
        {
            try
            {
                if (DriversToInstall.Count == 0)
                {
                    // An empty DriversToInstall throws here; the general catch logs it and returns
                    // FatalFailure with NoReboot, and no rescan or result message follows.
                    throw new InvalidOperationException("Cannot install graphics driver(Update). DriversToInstall is empty.");
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.InstallingNewGraphicsDriver);

                var executionInfo = new InstallerExecutionInfo
                {
                    DriverOperationType = DriverOperationType.Installation,
                    DriverOperationData = DriversToInstall,
                    OperationsDefinition = GfxInstallDefinition.CreateInstance(DriversToInstall),
                    VerifyOperationsAfterExecution = true
                };

                // ConfigureAwait(false) lets the rest of the method continue without returning to
                // the captured context.
                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // The hardware rescan comes before the result is logged, and both are skipped if
                // execution throws.
                CfgMgr32Api.ScanForHardwareChanges();
                LogInstallationResultMessage(result);

                return result;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while installing graphics drivers.");
                // Cancellation is rethrown to the caller instead of being turned into a failure
                // result.
                throw;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot);
            }
        }

        #endregion Private Methods
    }
}
