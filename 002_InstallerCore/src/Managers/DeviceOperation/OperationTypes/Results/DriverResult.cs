/*
 * Holds an operation outcome like GeneralResult, plus an optional WinApiReturnCode that is null
 * unless set. The log message starts empty.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Results
{
    public class DriverResult : IOperationResult
    {
        public OperationResult OperationResult { get; set; }

        public string ResultLogMessage { get; set; } = string.Empty;

        public RebootType Reboot { get; set; }

        public int? WinApiReturnCode { get; set; }
    }
}
