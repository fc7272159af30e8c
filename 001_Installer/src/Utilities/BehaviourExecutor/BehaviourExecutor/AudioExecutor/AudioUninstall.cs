/*
 * Removes audio drivers from a given set of devices, with the steps grouped by stage as lists of
 * delegates. The pre-actions run the base pre-steps, collect driver data through
 * AudioUninstallSelector, and log the final INF lists. The single main operation removes the
 * selected drivers through InstallerExecutionManager. The success stage checks whether the devices
 * need a final reboot, and the clean-up, always-run and failure stages are empty. The selector is
 * created on first use and cached, and the cancellation token from the constructor is passed to
 * the execution manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions.MediaDevicesDefinition;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors;
using Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.AudioDriverSelector;
using static Installer.Core.Managers.DeviceOperation.Helpers.LoggingHelpers;
using static Installer.Core.Managers.DeviceOperation.Helpers.ResultHelpers;
using static Installer.Utilities.BehaviourExecutor.ExecutorHelpers;

namespace Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor
{
    public class AudioUninstall : BehaviourBase
    {
        private readonly ICollection<DeviceDataBundle> _devicesToUninstall;
        /// <summary>
        /// Null until BehaviorDriverSelector is first read. After that it holds the
        /// AudioUninstallSelector built for these devices.
        /// </summary>
        private IDriverSelector _behaviorDriverSelector;

        public AudioUninstall(ICollection<DeviceDataBundle> devicesToUninstall, CancellationToken ct)
        {
            _devicesToUninstall = devicesToUninstall ?? throw new ArgumentNullException(nameof(devicesToUninstall));
            // Stored in the base-class CancellationToken property, which is handed to each
            // InstallerExecutionManager created here.
            CancellationToken = ct;
        }

        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                // The sequence yields in a fixed order: base pre-steps, then data collection, then
                // the report that reads DriversToInstall and DriversToUninstall.
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                yield return ReportInfoAboutDriversAsync;
            }
        }

        /// <summary>
        /// A new empty list is returned on each read, so this stage adds no work to an uninstall.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations => new List<Func<Task<IOperationResult>>>();

        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get
            {
                yield return UninstallDriversAsync;
            }
        }

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted => new List<Func<Task<IOperationResult>>>();

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                // The lambda delays the check until the stage runs. It asks only about a final
                // reboot for the same devices that were targeted.
                yield return () => CheckOfDeviceRebootAsync(_devicesToUninstall, RebootType.FinalReboot);
            }
        }

        public override IEnumerable<Func<Task>> PostActionsOnFailure => new List<Func<Task>>();

        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ??= new AudioUninstallSelector(_devicesToUninstall);

        protected override string StartLogMessage => Lang.DriverUninstallAudio_UninstallationHasStartedMessage;

        protected override string FailLogMessage => Lang.DriverUninstallAudio_DriverUninstallFailedMessage;

        protected override string SuccessLogMessage => Lang.DriverUninstallAudio_DriverUninstallSuccessMessage;

        /// <summary>
        /// Runs on a thread-pool task. Cancellation is logged and rethrown, while any other
        /// exception is logged and turns into a FatalFailure result with no reboot.
        /// </summary>
        protected override Task<IOperationResult> ReportInfoAboutDriversAsync()
            => Task.Run<IOperationResult>(() =>
            {
                try
                {
                    // Get InfFile from DriverDataBundles
                    var installInfs = DriversToInstall.Select(i => i.InfFile).ToList();
                    var uninstallInfs = DriversToUninstall.Select(i => i.InfFile).ToList();

                    // Log driver inf lists
                    installInfs.LogInfFilesAfterFinalSelection(uninstallInfs);

                    return GeneralSuccessfulResult;
                }
                catch (OperationCanceledException)
                {
                    Logger.Warning("Operation has been canceled while reporting information about drivers.");
                    throw;
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc);
                }

                // Reached only after a non-cancellation exception has been logged.
                return GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot, "");
            });

        /// <summary>
        /// An empty DriversToUninstall counts as an error here. The InvalidOperationException is
        /// caught below, logged, and turned into a FatalFailure driver result, whereas
        /// AudioUpdate's removal step returns success in that case.
        /// </summary>
        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                // Check for drivers to uninstall
                if (DriversToUninstall.Count == 0)
                    throw new InvalidOperationException("Cannot uninstall audio driver(Uninstall). DriversToUninstall is empty.");

                // Notify observers
                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.UninstallingAudioDriver);

                // Create operation definition
                var uninstallDefinition = AudioUninstallDefinition.CreateInstance(DriversToUninstall);

                // Execution info
                var executionInfo = new InstallerExecutionInfo()
                {
                    DriverOperationType = DriverOperationType.Uninstallation,
                    DriverOperationData = DriversToUninstall,
                    OperationsDefinition = uninstallDefinition,
                    VerifyOperationsAfterExecution = false // Don't verify the devices after uninstallation
                };

                // Execute operations
                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // Log fail message if something gone wrong
                if (result.Reboot == RebootType.FinalReboot || result.OperationResult == OperationResult.FatalFailure)
                {
                    // A result that only asks for a FinalReboot also counts as a failure here, so
                    // the message goes to both the log and the installation details. The result
                    // itself is still returned unchanged.
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // Rescan for devices because one device could be hidden after uninstallation
                CfgMgr32Api.ScanForHardwareChanges();

                // The manager's result is passed on as it is, including its reboot type, after the
                // hardware rescan has run.
                return result;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while uninstalling audio drivers.");
                // Rethrowing keeps cancellation from being reported as a FatalFailure result.
                throw;
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }

            // Reached only after a non-cancellation exception has been logged. It is built with
            // GetDriverResult, while the report step's failure uses GetGeneralResult.
            return GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0, "");

        }
    }
}
