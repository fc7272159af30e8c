/*
 * Runs the ordered operations one at a time; each runs only when its conditions hold, and every
 * step's result is recorded. Each operation whose run returned is pushed on a stack. On a fatal
 * result or on cancellation, the stack is popped so completed operations are reversed newest
 * first. The overall result comes from the recorded results: the first fatal driver result if
 * there is one, otherwise a general result with the largest reboot request. Cancellation is
 * rethrown after reversal, while any other escaping exception yields a fatal general result
 * without reversal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.Executor
{
    public class InstallerExecutionManager : InstallerExecutionBase
    {
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Holds only operations whose RunAsync returned. Skipped operations and those that threw
        /// are never pushed, so they are never reversed.
        /// </summary>
        private readonly Stack<DriverOperation> _executedOperationStack = new Stack<DriverOperation>();

        public InstallerExecutionManager(InstallerExecutionInfo driverOperationInfo, CancellationToken ct) : base(driverOperationInfo)
        {
            _cancellationToken = ct;
        }

        public async Task<IOperationResult> ExecuteOperationsAsync()
        {
            try
            {
                foreach (var operation in Operations)
                {
                    // Checking before each step lets a cancellation between operations reach the
                    // handler below, which reverses the steps already done.
                    if (_cancellationToken.IsCancellationRequested)
                        _cancellationToken.ThrowIfCancellationRequested();

                    var result = await ExecuteOperationAsync(operation, InstallerExecutionInfo.VerifyOperationsAfterExecution, _cancellationToken).ConfigureAwait(false);
                    // A skipped operation contributes a general success result, so it never turns
                    // the overall outcome into a failure.
                    ExecutedOperationsResults.Add(result);

                    // A fatal failure, also in the last operation, stops the run and reverses
                    // what ran.
                    if (result.OperationResult == OperationResult.FatalFailure)
                    {
                        Logger.Error("Aborting operation. (last operation fatal failed)");
                        await ExecuteReverseOperationsAsync().ConfigureAwait(false);
                        return GetInstallerProcessResult();
                    }
                }

                var installerResult = GetInstallerProcessResult();
                // The summary is logged only after a full pass; the fatal-abort path above returns
                // without it.
                LogSummaryMessage(installerResult);
                return installerResult;
            }
            catch (OperationCanceledException)
            {
                Logger.Warning("The operations execution has been canceled.");
                await ExecuteReverseOperationsAsync().ConfigureAwait(false);
                // Rethrown after reversal, so the caller sees the cancellation and the final
                // return below is not reached.
                throw;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while executing operations.");
            }

            // Reached only after a non-cancellation exception. No reversal runs on this path, and
            // no reboot is requested.
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot);
        }

        public async Task ExecuteImitatedForwardOperationAsync(DriverOperation operation, CancellationToken ct)
        {
            // Simulates a step without doing any work: it waits 3 seconds for an InfOperation and
            // 0.1 seconds for anything else. A cancelled token ends the wait with an exception.
            await Task.Delay(operation is InfOperation ? TimeSpan.FromSeconds(3) : TimeSpan.FromSeconds(0.1), ct);
        }

        private static void LogSummaryMessage(IOperationResult operationResult)
        {
            if (operationResult.OperationResult == OperationResult.Success)
            {
                Logger.Message("All driver operations succeeded.");
            }
            else
            {
                Logger.Error("An error occurred while executing the operations.");
            }
        }

        private async Task<IOperationResult> ExecuteOperationAsync(DriverOperation operation, bool verifyOperation, CancellationToken ct)
        {
            LogOperationInfo(operation);

            // An unmet condition returns success without pushing the operation, so it has nothing
            // to reverse later.
            if (!operation.AllOperationConditionsAreSatisfied)
            {
                Logger.Message("Skipping operation (operation conditions not satisfied).");
                return ResultHelpers.GeneralSuccessfulResult;
            }

            DisplayUiOperationInfo(operation);
            Logger.Message("All operation conditions are satisfied. Running operation.");
            try
            {
                // Checked again right before running, so a cancellation raised during condition
                // checks stops this step before it starts.
                if (ct.IsCancellationRequested)
                    ct.ThrowIfCancellationRequested();

                var result = await operation.RunAsync().ConfigureAwait(false);

                // The operation is pushed even when its result is a failure or its verification
                // throws, so a failed but completed step still gets reversed.
                _executedOperationStack.Push(operation);

                LogOperationResult(result);

                if (verifyOperation)
                {
                    VerifyOperationResult(operation);
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                var operationName = GetLoggerOperationName(operation);
                Logger.Warning("The operation has been canceled. Operation name = \"" + (operationName ?? string.Empty) + "\".");
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a FatalFailure result that carries the exception
                // message. The operation is not pushed, but the caller sees the fatal result and
                // reverses the earlier steps.
                Logger.Error($"Unknown operation error. {ex.Message}");
                return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, RebootType.NoReboot, ex.Message);
            }
        }

        private async Task ExecuteReverseOperationsAsync()
        {
            try
            {
                Logger.Message("Reversing executed operations:");

                // Last-in, first-out: if A, B and C ran, C is reversed first, then B, then A.
                // TryPop stops when the stack is empty, so a second call does nothing.
                while (_executedOperationStack.TryPop(out DriverOperation operation))
                {
                    if (operation == null)
                    {
                        Logger.Error("The operation is NULL, while reversing.");
                        continue;
                    }

                    // No cancellation token is passed, so reversals run even after the run itself
                    // was cancelled.
                    await ExecuteReverseOperationAsync(operation, InstallerExecutionInfo.VerifyOperationsAfterExecution).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // An exception other than DriverOperationException ends the loop here, and the
                // operations still on the stack stay there.
                Logger.Exception(ex, "Something went wrong while executing reverse operations.");
            }
        }

        private async Task ExecuteReverseOperationAsync(DriverOperation operation, bool verifyOperation)
        {
            LogReverseOperationInfo(operation);

            try
            {
                // Non-reversible operations are skipped without a log entry or UI message.
                if (!(operation is IReversibleOperationOnFailure))
                    return;

                DisplayUiReverseOperationInfo(operation);
                var reversedOperations = ((IReversibleOperationOnFailure)operation).GetReverseOperations();
                foreach (var reverseOperation in reversedOperations)
                {
                    await reverseOperation.RunAsync().ConfigureAwait(false);
                }

                // Backups are removed only after every reverse operation has run without throwing.
                if (operation is IReversibleOperationWhichCreatesBackup reversibleOperationWhichCreatesBackup)
                {
                    reversibleOperationWhichCreatesBackup.RemoveBackups();
                }

                if (verifyOperation)
                {
                    VerifyOperationResult(operation);
                }
            }
            catch (DriverOperationException ex)
            {
                Logger.Error($"Driver operation error. {ex.Message}");
            }
        }

        /// <summary>
        /// Simulates a reversal by waiting once per reverse operation, with the same 3-second and
        /// 0.1-second timing as the forward simulation.
        /// </summary>
        private async Task ExecuteImitatedReverseOperationAsync(DriverOperation operation, CancellationToken ct)
        {
            if (operation is IReversibleOperationOnFailure)
            {
                Logger.Warning("Running reversed operation.");

                IList<DriverOperation> reversedOperations = ((IReversibleOperationOnFailure)operation).GetReverseOperations();
                for (int j = 0; j < reversedOperations.Count; j++)
                {
                    await Task.Delay(reversedOperations.ElementAtOrDefault(j) is InfOperation ? TimeSpan.FromSeconds(3) : TimeSpan.FromSeconds(0.1), ct).ConfigureAwait(false);
                }
            }
            else
            {
                Logger.Warning("Skipping non-reversible operation.");
            }
        }

        private IOperationResult GetInstallerProcessResult()
        {
            // Example: with results [success, fatal driver result X, fatal general result], X
            // itself is returned with its own message and reboot value.
            var firstFailedOperationResultIfItExists = ExecutedOperationsResults.FirstOrDefault(r => r is DriverResult && r.OperationResult == OperationResult.FatalFailure);
            if (firstFailedOperationResultIfItExists != null)
                return firstFailedOperationResultIfItExists;

            // Without a fatal driver result, a fatal general result, such as one built from a
            // caught exception, still makes the overall outcome FatalFailure.
            var operationResult = ExecutedOperationsResults.Any(r => r.OperationResult == OperationResult.FatalFailure)
                                      ? OperationResult.FatalFailure
                                      : OperationResult.Success;

            // OrderByDescending picks the highest RebootType value among all results, so a later
            // enum member outranks an earlier one. With no results, the enum's default value is
            // used.
            var rebootType = ExecutedOperationsResults.OrderByDescending(o => o.Reboot).FirstOrDefault()?.Reboot ?? default(RebootType);
            return ResultHelpers.GetGeneralResult(operationResult, rebootType);
        }
    }
}
