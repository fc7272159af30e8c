/*
 * Removes a named service as one installer step. `RunAsync` deletes the service when it is present
 * and turns failures into an operation result rather than throwing. `VerifyOperationResults` is
 * meant to be called afterwards and throws when the service is still there.
 */
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Models.Exceptions;
using Installer.Core.Resources.Languages;
using System.Globalization;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Services
{
    public class RemoveServiceOperation : ServiceOperation, IVerifiableOperation
    {
        #region Constructors

        public RemoveServiceOperation(string serviceName)
            : base(serviceName)
        {
        }

        #endregion

        #region Properties

        public override string OperationUiDescription
        {
            get { return string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_RemoveServiceDescription, ServiceName); }
        }

        public override string OperationLoggerDescription => "Remove the \"" + ServiceName + "\" service.";

        #endregion

        #region Methods

        public override async Task<IOperationResult> RunAsync()
        {
            // A service that does not exist counts as removed. It returns success without touching
            // `OperationHasBeenExecuted`, which stays false.
            bool serviceExists = ServiceHelpers.ServiceExists(ServiceName);

            if (!serviceExists)
            {
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }

            try
            {
                await ServiceHelpers.DeleteServiceAsync(ServiceName).ConfigureAwait(false);
                // Set only after the delete call completes, so it marks that this operation
                // actually removed the service.
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (ServiceOperationException ex)
            {
                // Only `ServiceOperationException` is turned into a result: success when
                // `IgnoreErrors` is set, otherwise `FailureButContinue`. Other exception types
                // leave `RunAsync` uncaught.
                return ResultHelpers.GetGeneralResult(IgnoreErrors ? OperationResult.Success : OperationResult.FailureButContinue, RebootType.NoReboot, "Problem with removing service. Reason: " + ex.Message + ".");
            }
        }

        /// <summary>
        /// Checks the service's presence again and throws `DriverOperationException` if it remains;
        /// it returns silently otherwise.
        /// </summary>
        public void VerifyOperationResults()
        {
            bool serviceStillExists = ServiceHelpers.ServiceExists(ServiceName);

            if (serviceStillExists)
            {
                throw new DriverOperationException("The " + ServiceName + " service still exists (it shouldn't).");
            }
        }

        #endregion
    }
}
