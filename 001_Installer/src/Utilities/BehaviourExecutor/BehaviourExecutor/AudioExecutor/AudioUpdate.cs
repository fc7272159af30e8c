/*
 * Replaces audio drivers on a set of devices in three steps: remove the selected old drivers,
 * check whether a reboot is needed before continuing, then install the new drivers. The
 * pre-actions run the base pre-steps, collect driver data through AudioUpdateSelector, and run the
 * inherited report step. Clean-up runs the optional removal and then the BeforeContinuationReboot
 * check. The main stage installs with verification turned on, and the success stage ends with a
 * FinalReboot check. The selector is created on first use and cached, and both executions share
 * the cancellation token from the constructor.
 */
using System;
using System.Collections.Generic;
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
    public class AudioUpdate : BehaviourBase
    {
        private readonly ICollection<DeviceDataBundle> _devicesToUpdate;
        /// <summary>
        /// Null until BehaviorDriverSelector is first read. After that it holds the
        /// AudioUpdateSelector built for these devices.
        /// </summary>
        private IDriverSelector _behaviorDriverSelector;

        public AudioUpdate(ICollection<DeviceDataBundle> devicesToUpdate, CancellationToken ct)
        {
            _devicesToUpdate = devicesToUpdate ?? throw new ArgumentNullException(nameof(devicesToUpdate));
            // Stored in the base-class CancellationToken property, which both the removal and the
            // install executions receive.
            CancellationToken = ct;
        }

        public override IEnumerable<Func<Task<IOperationResult>>> PreActions
        {
            get
            {
                // ReportInfoAboutDriversAsync is not overridden in this class, so the base
                // implementation runs in the third slot, unlike AudioUninstall.
                yield return ExecutePreActionsAsync;
                yield return CollectDataAboutDriversAsync;
                yield return ReportInfoAboutDriversAsync;
            }
        }

        public override IEnumerable<Func<Task<IOperationResult>>> CleanUpOperations
        {
            get
            {
                // Removal of the old drivers is optional here. If the uninstall returns early on
                // an empty list, the reboot check with BeforeContinuationReboot still follows before the
                // install.
                yield return UninstallDriversAsync;
                // The lambda delays the check until the clean-up stage reaches it, so it sees the
                // device state left by the removal step.
                yield return () => CheckOfDeviceRebootAsync(_devicesToUpdate, RebootType.BeforeContinuationReboot);
            }
        }

        public override IEnumerable<Func<Task<IOperationResult>>> MainOperations
        {
            get
            {
                // The install is the only main operation. It depends on DriversToInstall having
                // been filled during the pre-actions.
                yield return InstallDriversAsync;
            }
        }

        /// <summary>
        /// New empty lists are returned on each read, so the always-run and failure stages do
        /// nothing for an update.
        /// </summary>
        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsAlwaysExecuted => new List<Func<Task<IOperationResult>>>();

        public override IEnumerable<Func<Task<IOperationResult>>> PostActionsOnSuccess
        {
            get
            {
                // The same devices are checked again after a successful install, this time only
                // for a final reboot.
                yield return () => CheckOfDeviceRebootAsync(_devicesToUpdate, RebootType.FinalReboot);
            }
        }

        public override IEnumerable<Func<Task>> PostActionsOnFailure => new List<Func<Task>>();

        protected override IDriverSelector BehaviorDriverSelector => _behaviorDriverSelector ??= new AudioUpdateSelector(_devicesToUpdate);

        protected override string StartLogMessage => Lang.DriverUpdateAudio_HasStartedMessage;

        protected override string FailLogMessage => Lang.DriverUpdateAudio_FailMessage;

        protected override string SuccessLogMessage => Lang.DriverUpdateAudio_SuccessMessage;

        /// <summary>
        /// Unlike AudioUninstall, an empty removal list returns GeneralSuccessfulResult at once,
        /// without notifying observers or rescanning hardware. An update with nothing to remove
        /// therefore goes straight on to the reboot check and the install.
        /// </summary>
        private async Task<IOperationResult> UninstallDriversAsync()
        {
            try
            {
                // Check for drivers to uninstall
                if (DriversToUninstall.Count == 0)
                    return GeneralSuccessfulResult;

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
                    VerifyOperationsAfterExecution = false // Don't verify the device after uninstallation
                };

                // Execute operations
                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // Log fail message if something gone wrong
                if (result.OperationResult == OperationResult.FatalFailure)
                {
                    // Only FatalFailure writes the failure message here. A result that asks for a
                    // FinalReboot is returned without it, which differs from AudioUninstall.
                    Logger.Error(FailLogMessage);
                    Logger.LogInstallationDetail(FailLogMessage);
                }

                // Rescan for devices because one device could be hidden after uninstallation
                CfgMgr32Api.ScanForHardwareChanges();

                // The manager's result is returned unchanged after the rescan, so any reboot
                // request it carries goes on to the stage runner.
                return result;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while uninstalling drivers.");
                // Rethrowing keeps cancellation from being reported as a FatalFailure result.
                throw;
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }

            // Reached only after a non-cancellation exception has been logged. It uses
            // GetDriverResult, while the install path's failure uses GetGeneralResult.
            return GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 0, "");
        }

        /// <summary>
        /// An empty install list throws, and the catch below turns that into a FatalFailure general
        /// result. An update with nothing to install therefore always fails, even when the removal
        /// succeeded.
        /// </summary>
        private async Task<IOperationResult> InstallDriversAsync()
        {
            try
            {
                // Check for drivers to install
                if (DriversToInstall.Count == 0)
                    throw new InvalidOperationException("Cannot install audio driver(Update). DriversToInstall is empty.");

                // Notify observers
                InstallationStatusInformer.Instance.NotifyObservers(InstallationStatus.InstallingNewAudioDriver);

                // Create operation definition
                var installDefinition = AudioInstallDefinition.CreateInstance(DriversToInstall);

                // Execution info
                var executionInfo = new InstallerExecutionInfo()
                {
                    DriverOperationType = DriverOperationType.Installation,
                    DriverOperationData = DriversToInstall,
                    OperationsDefinition = installDefinition,
                    VerifyOperationsAfterExecution = true
                };

                // Execute operations
                var result = await new InstallerExecutionManager(executionInfo, CancellationToken).ExecuteOperationsAsync().ConfigureAwait(false);

                // Rescan for devices because one device could be hidden after installation
                CfgMgr32Api.ScanForHardwareChanges();

                // Log installation message(Success/Restart required/Force restart required)
                LogInstallationResultMessage(result);

                // Verification after execution is turned on for this path, unlike either removal
                // path. The result is returned as the manager gave it, after it has been logged.
                return result;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("Operation has been canceled while installing audio drivers.");
                // Rethrowing lets cancellation stop the remaining stages instead of becoming a
                // failure result.
                throw;
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }

            // Reached only after a non-cancellation exception has been logged. The FatalFailure
            // result asks for no reboot.
            return GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot, "");
        }
    }
}
