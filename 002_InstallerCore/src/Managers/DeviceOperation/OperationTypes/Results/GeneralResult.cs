/*
 * Default result holder. Unless assigned, the outcome is FailureButContinue with an empty message,
 * so an unfilled result reads as a non-fatal failure.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Results
{
    public class GeneralResult : IOperationResult
    {
        public OperationResult OperationResult { get; set; } = OperationResult.FailureButContinue;

        public string ResultLogMessage { get; set; } = string.Empty;

        public RebootType Reboot { get; set; }
    }
}
