/*
 * Shared helpers for running an ordered list of driver operations: step logging, result logging,
 * verification and UI messages. The operation list is read lazily from the execution info and
 * cached, and an operation's place in it gives the [n/total] tag on log entries. The condition log
 * evaluates each condition again and marks it PASSED or FAILED. Results go to the error, warning
 * or message log according to their outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.Executor
{
    public class InstallerExecutionBase
    {
        /// <summary>
        /// Required at construction; a null value throws ArgumentNullException, so derived classes
        /// can read it without null checks.
        /// </summary>
        protected readonly InstallerExecutionInfo InstallerExecutionInfo;
        private IList<DriverOperation> _operations;

        /// <summary>
        /// Derived classes append one result per executed step and derive the overall outcome from
        /// this collection.
        /// </summary>
        protected ICollection<IOperationResult> ExecutedOperationsResults { get; } = new List<IOperationResult>();

        protected InstallerExecutionBase(InstallerExecutionInfo installerExecutionInfo)
        {
            InstallerExecutionInfo = installerExecutionInfo ?? throw new ArgumentNullException(nameof(installerExecutionInfo));
        }

        protected IList<DriverOperation> Operations
        {
            // The list is copied on first access and reused afterwards, so the step numbers keep
            // that first order for the whole run.
            get => _operations ?? (_operations = InstallerExecutionInfo.OperationsDefinition.OrderedOperations.ToList());
        }

        protected void LogOperationInfo(DriverOperation driverOperation)
        {
            if (driverOperation == null)
                throw new ArgumentNullException(nameof(driverOperation));

            var sb = new StringBuilder();
            // The tag is position/count: the third of five operations gives [3/5]. An operation
            // missing from the list gets IndexOf -1 and shows as [0/5].
            sb.AppendLine($"\n\n[{GetOperationStatus(driverOperation)}]");
            var conditionsDescription = GetOperationConditionsDescription(driverOperation);
            // Without conditions, the entry ends with the operation name. With conditions, the
            // name line is followed by a header and one line per condition.
            if (string.IsNullOrEmpty(conditionsDescription))
            {
                sb.Append("Operation: " + GetLoggerOperationName(driverOperation));
            }
            else
            {
                sb.AppendLine("Operation: " + GetLoggerOperationName(driverOperation));
                sb.AppendLine("Operation conditions:");
                sb.Append(conditionsDescription);
            }

            Logger.Message(sb.ToString());
        }

        protected void LogReverseOperationInfo(DriverOperation driverOperation)
        {
            // Only reversible operations produce a log entry; for any other operation this method
            // writes nothing.
            if (!(driverOperation is IReversibleOperationOnFailure))
                return;

            var sb = new StringBuilder();
            sb.AppendLine($"\n\n[{GetOperationStatus(driverOperation)}]");
            foreach (var reverseOperationName in GetReversedOperationNames(driverOperation))
            {
                sb.Append("Reverse operation: " + reverseOperationName);
            }

            Logger.Message(sb.ToString());
        }

        private static string GetConditionDescription(Condition condition)
        {
            // Reading IsSatisfied runs the condition's check again, so the logged status reflects
            // the system state at logging time.
            var status = condition.IsSatisfied ? "PASSED" : "FAILED";
            return $"- [{status}] {condition}";
        }

        private static string GetOperationConditionsDescription(DriverOperation driverOperation)
        {
            var conditions = driverOperation.AllConditionsToSatisfy;

            if (!conditions.Any())
                return string.Empty;

            var conditionsStrings = conditions.Select(GetConditionDescription);

            // The lines are joined with \n, so the last condition has no trailing newline and the
            // entry ends right after it.
            return string.Join("\n", conditionsStrings);
        }

        protected static string GetLoggerOperationName(DriverOperation operation)
            => operation?.OperationLoggerDescription ?? "Missing operation name!!";

        protected static void VerifyOperationResult(DriverOperation operation)
        {
            // Only operations that implement IVerifiableOperation are verified; for any other
            // operation this does nothing.
            if (operation is IVerifiableOperation verifiableOperation)
                verifiableOperation.VerifyOperationResults();
        }

        protected static void LogOperationResult(IOperationResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // FatalFailure goes to the error log and FailureButContinue to the warning log. Any
            // other outcome, success included, is written as a normal message.
            if (result.OperationResult == Models.Enums.OperationResult.FatalFailure)
            {
                Logger.Error(result.ResultLogMessage);
            }
            else if (result.OperationResult == Models.Enums.OperationResult.FailureButContinue)
            {
                Logger.Warning(result.ResultLogMessage);
            }
            else
            {
                Logger.Message(result.ResultLogMessage);
            }
        }

        protected static void DisplayUiOperationInfo(DriverOperation driverOperation)
        {
            var operationDescription = driverOperation?.OperationUiDescription;

            // Operations without a UI description show nothing to the user.
            if (operationDescription == null)
                return;

            Logger.LogInstallationDetail(operationDescription);
        }

        protected static void DisplayUiReverseOperationInfo(DriverOperation driverOperation)
        {
            var operationDescription = driverOperation?.OperationUiDescription;

            if (operationDescription == null)
                return;

            // The localized reverse prefix from Lang is placed before the same UI description used
            // by the forward step.
            Logger.LogInstallationDetail(Lang.OperationExecutor_ReverseOperationDescription + operationDescription);
        }

        private static IList<string> GetReversedOperationNames(DriverOperation driverOperation)
        {
            if (driverOperation is IReversibleOperationOnFailure reversibleOperationOnFailure)
            {
                List<string> reverseOperationNames = new List<string>();
                // Each reverse operation contributes its ToString text, and null or empty names
                // are left out of the list.
                foreach (DriverOperation operation in reversibleOperationOnFailure.GetReverseOperations())
                {
                    var operationName = operation.ToString();
                    if (!string.IsNullOrEmpty(operationName))
                    {
                        reverseOperationNames.Add(operationName);
                    }
                }
                return reverseOperationNames;
            }

            return new List<string>();
        }

        private string GetOperationStatus(DriverOperation operation) => $"{Operations.IndexOf(operation) + 1}/{Operations.Count}";
    }
}
