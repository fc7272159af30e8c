/*
 * Builds result objects from an outcome, a reboot type and a message, and the driver variant also
 * carries a Windows API return code that defaults to 0.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.Helpers
{
    public static class ResultHelpers
    {
        /// <summary>
        /// Computed properties, so each read builds a new object instead of sharing one instance.
        /// </summary>
        public static GeneralResult GeneralSuccessfulResult => GetGeneralResult(OperationResult.Success, RebootType.NoReboot, "Operation was successful.");
        public static DriverResult DriverSuccessfulResult => GetDriverResult(OperationResult.Success, RebootType.NoReboot, 0, "Operation was successful.");

        /// <summary>
        /// A null winApiReturnCode is passed through unchanged into the result.
        /// </summary>
        public static DriverResult GetDriverResult(OperationResult operationResult = OperationResult.Success, RebootType reboot = RebootType.NoReboot, int? winApiReturnCode = 0, string resultMessage = "")
        {
            return new DriverResult()
            {
                OperationResult = operationResult,
                Reboot = reboot,
                ResultLogMessage = resultMessage,
                WinApiReturnCode = winApiReturnCode
            };
        }

        public static GeneralResult GetGeneralResult(OperationResult operationResult = OperationResult.Success, RebootType reboot = RebootType.NoReboot, string resultMessage = "")
        {
            return new GeneralResult()
            {
                OperationResult = operationResult,
                Reboot = reboot,
                ResultLogMessage = resultMessage
            };
        }
    }
}
