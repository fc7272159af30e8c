/*
 * Chooses a graphics or audio behaviour executor for a set of devices and runs its step groups in
 * a fixed order, recording each step's result. CreateInstance builds the director, and Initialize
 * then picks the executor from BehaviourExecutorDefinitions by the devices' INF kind and the
 * operation type, then adds one seed success result. ExecuteInstallationProcessAsync runs
 * pre-actions, cleanup, main operations and the always-run post actions, then success or failure
 * post actions chosen from the last result. Every step reads the last recorded result through
 * CanContinue, so one blocking result skips every later step in the non-failure groups. One
 * CancellationTokenSource, whose token the executor also receives, is checked before each step,
 * and cancellation is rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Interop;
using System.Windows.Media;

using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Models.StatusInformer;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor;

namespace Installer.Utilities.BehaviourExecutor
{
    public class BehaviourExecutionDirector : IDisposable
    {
        #region Fields

        private static InstallationStatusInformer InstallationStatusInformer => InstallationStatusInformer.Instance;

        /// <summary>
        /// Owned and disposed by this director; its token is passed to the executor factory and
        /// checked before every step here, so CancelExecution reaches both.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly ICollection<DeviceDataBundle> _operationDevices;
        private readonly DeviceOperationType _deviceOperationType;
        private bool _disposedValue;

        #endregion

        #region Constructors

        private BehaviourExecutionDirector(ICollection<DeviceDataBundle> operationDevices, DeviceOperationType deviceOperationType)
        {
            _operationDevices = operationDevices ?? throw new ArgumentNullException(nameof(operationDevices));
            _deviceOperationType = deviceOperationType;
        }

        #endregion

        public BehaviourExecutor.IBehaviourExecutor BehaviourExecutor { get; set; }

        /// <summary>
        /// Never empty after Initialize because of the seed result, so Last() cannot throw before
        /// the first step has run.
        /// </summary>
        private IOperationResult LastOperationResult => BehaviourExecutor.OperationResults.Last();

        public static BehaviourExecutionDirector CreateInstance(ICollection<DeviceDataBundle> operationDevices, DeviceOperationType deviceOperationType)
        {
            var director = new BehaviourExecutionDirector(operationDevices, deviceOperationType);

            // Must run before use: it chooses the executor and adds the seed result that
            // CanContinue relies on; it throws for an empty, mixed or unsupported device set.
            director.Initialize();

            return director;
        }

        /// <summary>
        /// A DriverResult with FatalFailure is returned as it stands so its own details
        /// survive; otherwise the results are merged into one with the highest reboot type.
        /// </summary>
        public static IOperationResult GetGeneralProcessResult(ICollection<IOperationResult> results)
        {
            // Checked before merging, so a fatal DriverResult comes back as the same object; the
            // first one in enumeration order wins.
            var fatalDriverResult = results.FirstOrDefault(r => r is DriverResult { OperationResult: OperationResult.FatalFailure });
            if (fatalDriverResult != null)
            {
                return fatalDriverResult;
            }

            // FailureButContinue counts as Success here; only FatalFailure survives the merge.
            // Example: {Success, FailureButContinue} gives Success.
            var operationResult = results.Where(r => r.OperationResult == OperationResult.FatalFailure).Any() ? OperationResult.FatalFailure : OperationResult.Success;
            // Takes the reboot type with the largest numeric value; an empty collection yields
            // default(RebootType).
            var rebootType = results.Select(o => o.Reboot).OrderByDescending(r => (int)r).FirstOrDefault();

            return ResultHelpers.GetGeneralResult(operationResult, rebootType);
        }

        /// <summary>
        ///     Start the installation, display process.
        /// </summary>
        public async Task<ICollection<IOperationResult>> ExecuteInstallationProcessAsync()
        {
            try
            {
                InstallationStatusInformer.NotifyObservers(InstallationStatus.InitializingInstallation);

                await ExecuteBehaviorStepAsync(BehaviourExecutor.PreActions, "Something went wrong while executing pre-actions.").ConfigureAwait(true);

                // WPF rendering for the whole process is forced to software only while cleanup and
                // main operations run, and set back to Default after them.
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;

                await ExecuteBehaviorStepAsync(BehaviourExecutor.CleanUpOperations, "Something went wrong while executing cleanup operations.").ConfigureAwait(true);
                await ExecuteBehaviorStepAsync(BehaviourExecutor.MainOperations, "Something went wrong while executing main operations.").ConfigureAwait(true);

                RenderOptions.ProcessRenderMode = RenderMode.Default;

                InstallationStatusInformer.NotifyObservers(InstallationStatus.FinalizingOperations);
                await ExecuteBehaviorStepAsync(BehaviourExecutor.PostActionsAlwaysExecuted, "Something went wrong while executing general post actions.").ConfigureAwait(true);
                // Picks success or failure post actions from the result left last by all earlier
                // groups, including the always-executed ones.
                await ExecutePostActionsDependedOnLastResultAsync().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Just throw again. It was handled in class calling this.
                throw;
            }
            catch (Exception e)
            {
                // Other exceptions, such as NotSupportedException for an unexpected last result,
                // are logged and the results gathered so far are still returned.
                Logger.Exception(e);
            }

            // Skip(1) drops the seed result from Initialize. Example: seed plus three step results
            // returns three.
            return BehaviourExecutor.OperationResults.Skip(1).ToList();
        }

        public void CancelExecution()
        {
            // Only signals the token; the next ThrowIfCancellationRequested here, or the
            // executor's own checks, raise OperationCanceledException.
            _cancellationTokenSource.Cancel();
        }

        #region Helper Methods

        /// <summary>
        /// Steps stop once a result needs a reboot or is neither Success nor FailureButContinue.
        /// </summary>
        private bool CanContinue()
        {
            // Stops further steps even when the result itself is Success.
            if (LastOperationResult.Reboot == RebootType.BeforeContinuationReboot)
            {
                return false;
            }

            if (LastOperationResult.OperationResult == OperationResult.Success || LastOperationResult.OperationResult == OperationResult.FailureButContinue)
            {
                return true;
            }

            return false;
        }

        private async Task ExecutePostActionsDependedOnLastResultAsync()
        {
            // FailureButContinue shares the success branch; any other value throws
            // NotSupportedException, which ExecuteInstallationProcessAsync catches and logs.
            switch (LastOperationResult.OperationResult)
            {
                case OperationResult.Success or OperationResult.FailureButContinue:
                    await ExecuteBehaviorStepAsync(BehaviourExecutor.PostActionsOnSuccess, "Something went wrong while executing post actions on success.").ConfigureAwait(true);
                    break;
                case OperationResult.FatalFailure:
                    await ExecutePostActionsOnFailureAsync().ConfigureAwait(false);
                    break;
                default:
                    throw new NotSupportedException($"The specified result is not supported by {nameof(ExecuteInstallationProcessAsync)}. Operation result = \"{LastOperationResult.OperationResult}\".");
            }
        }

        private async Task ExecutePostActionsOnFailureAsync()
        {
            try
            {
                // CanContinue is not consulted here, and the results of these steps are awaited
                // but not recorded.
                foreach (var step in BehaviourExecutor.PostActionsOnFailure)
                {
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    await step().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Just throw again. It was handled in class calling this.
                throw;
            }
            catch (Exception e)
            {
                // A throwing failure step adds another FatalFailure and ends the remaining failure
                // steps.
                BehaviourExecutor.OperationResults.Add(ResultHelpers.GetGeneralResult(OperationResult.FatalFailure));
                Logger.Exception(e, "Something went wrong while executing post actions on failure.");
            }
        }

        /// <summary>
        /// Each result is appended before the next step, so the next CanContinue call sees it.
        /// </summary>
        private async Task ExecuteBehaviorStepAsync(IEnumerable<Func<Task<IOperationResult>>> stepOperations, string messageWhenExceptionThrown)
        {
            try
            {
                foreach (var stepOperation in stepOperations)
                {
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (!CanContinue())
                    {
                        // continue rather than break: remaining steps are skipped one by one, each
                        // still passing the cancellation check.
                        continue;
                    }

                    var executionResult = await stepOperation().ConfigureAwait(false);
                    BehaviourExecutor.OperationResults.Add(executionResult);
                }
            }
            catch (OperationCanceledException)
            {
                // Just throw again. It was handled in class calling this.
                throw;
            }
            catch (Exception e)
            {
                // A thrown step is recorded as FatalFailure, so CanContinue blocks every
                // later step and failure post-actions run.
                BehaviourExecutor.OperationResults.Add(ResultHelpers.GetGeneralResult(OperationResult.FatalFailure));
                Logger.Exception(e, messageWhenExceptionThrown);
            }
        }

        #region Executor & Operation Types mapping

        private void SetBehaviourExecutorForDisplayDrivers()
        {
            // The map holds Repair, StartOver, Uninstallation and Update; any other type fails
            // here, during CreateInstance.
            if (!BehaviourExecutorDefinitions.GraphicsDriversBehaviourDefinitions.ContainsKey(_deviceOperationType))
            {
                throw new NotSupportedException($"{nameof(DeviceOperationType)} = {_deviceOperationType} is not supported with {nameof(DisplayInfFile)}.");
            }

            BehaviourExecutor = BehaviourExecutorDefinitions.GraphicsDriversBehaviourDefinitions[_deviceOperationType].Invoke(_operationDevices, _cancellationTokenSource.Token);
        }

        private void SetBehaviourExecutorForMediaDrivers()
        {
            if (!BehaviourExecutorDefinitions.AudioDriversBehaviourDefinitions.ContainsKey(_deviceOperationType))
            {
                throw new NotSupportedException($"{nameof(DeviceOperationType)} = {_deviceOperationType} is not supported with {nameof(MediaInfFile)}.");
            }

            BehaviourExecutor = BehaviourExecutorDefinitions.AudioDriversBehaviourDefinitions[_deviceOperationType].Invoke(_operationDevices, _cancellationTokenSource.Token);
        }

        #endregion

        #endregion

        #region Initialization

        private void Initialize()
        {
            // Needed because All() on an empty list returns true, which would otherwise select the
            // display executor.
            if (_operationDevices.Count == 0)
            {
                throw new InvalidOperationException("Cannot select executor. Device list is empty.");
            }

            // A device qualifies if its current INF or the installer's matching INF is a
            // DisplayInfFile. Example: one display and one media device fail both tests and reach
            // the exception.
            if (_operationDevices.All(d => d.InfUsedByDevice is DisplayInfFile || d.MatchingInstallerInf is DisplayInfFile))
            {
                SetBehaviourExecutorForDisplayDrivers();
            }
            else if (_operationDevices.All(d => d.InfUsedByDevice is MediaInfFile || d.MatchingInstallerInf is MediaInfFile))
            {
                SetBehaviourExecutorForMediaDrivers();
            }
            else
            {
                throw new NotSupportedException("Cannot select executor. Devices are various types or are not supported.");
            }

            // Seed result: lets the first step pass CanContinue; ExecuteInstallationProcessAsync
            // strips it with Skip(1).
            BehaviourExecutor.OperationResults.Add(ResultHelpers.GeneralSuccessfulResult);
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards repeated Dispose calls so the token source is disposed once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource.Dispose();
                }

                _disposedValue = true;
            }
        }

        #endregion
    }
}
