/*
 * Removes the graphics drivers selected for a given set of devices, as a BehaviourBase behaviour
 * built from step lists. The pre-action steps run the base preparation and data collection and
 * then log the final install and uninstall INF selection. The driver choice comes from a
 * GraphicsUninstallSelector created on first use over the same device collection passed to the
 * constructor. The single main operation builds an uninstallation request from DriversToUninstall,
 * runs it through InstallerExecutionManager with the stored cancellation token and then rescans
 * hardware. The success list checks the devices for a final reboot; the clean-up, always-run and
 * failure lists are empty.
 */
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions.DisplayDevicesDefinition;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.GraphicsDriverSelector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor
{
    public class GraphicsUninstall : BehaviourBase
    {
        #region Private Fields

        /// <summary>
        /// Stored as the reference passed in; both the selector and the final reboot check read
        /// this same collection.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesToUninstall;

        /// <summary>
        /// Null until BehaviorDriverSelector is first read, then holds the one selector reused on
        /// later reads.
        /// </summary>
        private IDriverSelector? _behaviorDriverSelector;

        #endregion Private Fields

        #region Public Constructors

        public GraphicsUninstall(ICollection<DeviceDataBundle> devicesToUninstall, CancellationToken ct)
        {
            // A null collection fails here with ArgumentNullException instead of later, inside the
            // selector or the reboot check.
            _devicesToUninstall = devicesToUninstall ?? throw new ArgumentNullException(nameof(devicesToUninstall));
            // Kept on the base property; the InstallerExecutionManager created in the main
            // operation receives this token.
            CancellationToken = ct;
        }

        #endregion Public Constructors

        #region Pre Actions

        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                // The three steps are yielded in this order, so the report step comes after data
                // collection.
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                yield return ReportInfoAboutDriversAsync;
            }
        }

        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ?? (_behaviorDriverSelector = new GraphicsUninstallSelector(_devicesToUninstall));

        protected override string StartLogMessage => Lang.DriverUninstallGraphics_UninstallationHasStartedMessage;

        protected override string FailLogMessage => Lang.DriverUninstallGraphics_DriverUninstallFailedMessage;

        protected override string SuccessLogMessage => Lang.DriverUninstallGraphics_DriverUninstallSuccessMessage;

        protected override Task<IOperationResult> ReportInfoAboutDriversAsync() =>
            Task.Run<IOperationResult>(() =>
            {
                try
                {
                    // Each selected driver is reduced to its InfFile, and both lists are
                    // materialised before they are logged.
                    var infFilesToInstall = DriversToInstall.Select(i => i.InfFile).ToList();
                    var infFilesToUninstall = DriversToUninstall.Select(i => i.InfFile).ToList();

                    infFilesToInstall.LogInfFilesAfterFinalSelection(infFilesToUninstall);

                    return ResultHelpers.GeneralSuccessfulResult;
                }
                catch (OperationCanceledException)
                {
                    Logger.Warning("Operation has been canceled while reporting information about drivers.");
                    // Cancellation is rethrown to the caller; any other exception is logged and
                    // turned into the FatalFailure result below.
                    throw;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }

                // Reached only after a non-cancellation exception was caught, because the success
                // path returns inside the try.
                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot);
            });

        #endregion Pre Actions

        #region Clean Up Operations

        /// <summary>
        /// A new empty list on every read, so this behaviour has no clean-up steps.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations => new List<Func<Task<IOperationResult>>>();

        #endregion Clean Up Operations

        #region Main Actions

        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get
            {
                yield return UninstallDriversAsync;
            }
        }

        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                // With no drivers selected, the exception thrown here is caught by the general
                // handler below, logged, and the step returns FatalFailure with NoReboot and 0.
                if (DriversToUninstall.Count == 0)
                {
                    throw new InvalidOperationException("Cannot uninstall graphics driver(Uninstall). DriversToUninstall is empty.");
                }

                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.UninstallingGraphicsDriver);

                // DriversToUninstall feeds both the operation data and the definition built from
                // it, so both describe the same drivers.
                var executionInfo = new InstallerExecutionInfo
                {
                    DriverOperationType = DriverOperationType.Uninstallation,
                    DriverOperationData = DriversToUninstall,
                    OperationsDefinition = GfxUninstallDefinition.CreateInstance(DriversToUninstall),
                    VerifyOperationsAfterExecution = false
                };

                // ConfigureAwait(false) lets the rest of the method continue without returning to
                // the captured context.
                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // A FinalReboot request is logged as a failure here, in the same way as
                // an outright Fail.
                if (result.Reboot == RebootType.FinalReboot || result.OperationResult == OperationResult.FatalFailure)
                {
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // Runs after every returned result, failed or not, but is skipped when execution
                // throws, because neither catch block rescans.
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
                // Built with GetDriverResult and a trailing 0, while the report step's failure
                // uses GetGeneralResult.
                return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0);
            }
        }

        #endregion Main Actions

        #region Post Actions Always Executed

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted => new List<Func<Task<IOperationResult>>>();

        #endregion Post Actions Always Executed

        #region Post Actions On Success

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                // The lambda captures the constructor's device collection and checks it against
                // FinalReboot only when the step is invoked.
                yield return () => ExecutorHelpers.CheckOfDeviceRebootAsync(_devicesToUninstall, RebootType.FinalReboot);
            }
        }

        #endregion Post Actions On Success

        #region Post Actions On Failure

        /// <summary>
        /// Failure steps are plain Task delegates rather than IOperationResult producers; this list
        /// is empty.
        /// </summary>
        public override IEnumerable<Func<Task>> PostActionsOnFailure => new List<Func<Task>>();

        #endregion Post Actions On Failure
    }
}
