/*
 * Stops a named service through ServiceHelpers when the service exists and is running. An absent
 * or non-running service counts as success without marking the operation as executed. Only
 * ServiceOperationException is turned into a FailureButContinue result, and any other exception
 * leaves RunAsync uncaught. Verification accepts a service that no longer exists and otherwise
 * requires it to be stopped.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Models.Exceptions;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Services
{
    public class StopServiceOperation : ServiceOperation, IVerifiableOperation
    {
        public StopServiceOperation(string serviceName)
            : base(serviceName)
        {
        }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_StopServiceDescription, ServiceName);

        public override string OperationLoggerDescription =>
            "Stops the \"" + ServiceName + "\" service.";

        public override async Task<IOperationResult> RunAsync()
        {
            // Skipping here leaves OperationHasBeenExecuted false, because nothing was changed.
            if (NoNeedToStopService())
            {
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            try
            {
                await ServiceHelpers.StopServiceAsync(ServiceName).ConfigureAwait(false);
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (ServiceOperationException e)
            {
                string resultLogMessage = "Problem with service stopping. Reason: " + e.Message + ".";
                // A stop failure never ends the run, whatever the error settings.
                return ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue, RebootType.NoReboot, resultLogMessage);
            }
        }

        public void VerifyOperationResults()
        {
            if (ServiceHelpers.ServiceExists(ServiceName) == false)
            {
                // The service has been uninstalled.
                return;
            }

            // RunAsync checks for "not running", while this check requires "stopped". A service
            // reported as neither is skipped by RunAsync yet makes this check throw.
            if (ServiceHelpers.IsServiceStopped(ServiceName) == false)
            {
                throw new DriverOperationException("The " + ServiceName + " service has not stopped.");
            }
        }

        /// <summary>
        /// True when the service does not exist or is not running. ServiceExists is checked first,
        /// so IsServiceRunning is only asked about an existing service.
        /// </summary>
        private bool NoNeedToStopService()
        {
            return ServiceHelpers.ServiceExists(ServiceName) == false ||
                   ServiceHelpers.IsServiceRunning(ServiceName) == false;
        }
    }
}
