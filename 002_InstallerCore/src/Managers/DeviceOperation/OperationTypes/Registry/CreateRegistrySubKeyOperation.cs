/*
 * Creates a registry subkey by calling Key.CreateAsync and maps any exception to FatalFailure or
 * FailureButContinue through StopOnErrors. Reversal is a DeleteRegistrySubKeyOperation, and
 * verification only checks that the key exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Registry
{
    /// <summary>
    /// Operation to create a registry "folder" aka sub key.
    /// </summary>
    public class CreateRegistrySubKeyOperation : RegistryOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall, IVerifiableOperation
    {
        public CreateRegistrySubKeyOperation(Helpers.Registry.Key.RegistryKey registryKey)
        {
            // Not null-checked. A null key only fails where Key is first dereferenced: in a
            // description property, or in RunAsync, where the catch turns it into a failure
            // result.
            Key = registryKey;
        }

        public bool CreateIfDoesNotExist { get; set; }

        public bool DisallowToRunAsReverse { get; set; }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_CreateRegistrySubKeyDescription, Key.SubKeyName ?? "NULL");

        public override string OperationLoggerDescription =>
            "Create \"" + Key.SubKeyName + "\" registry key";

        public override async Task<IOperationResult> RunAsync()
        {
            try
            {
                // Called whether or not the key already exists.
                await Key.CreateAsync().ConfigureAwait(false);
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (Exception e)
            {
                string resultLogMessage = $"Problem with creating a {Key} key. Reason: {e.Message}.";
                return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                    RebootType.NoReboot, resultLogMessage);
            }
        }

        /// <summary>
        /// The delete operation's default removes the key even if it is not empty, so values added
        /// under it later are deleted with it.
        /// </summary>
        public IList<DriverOperation> GetReverseOperations()
        {
            return new List<DriverOperation>
            {
                new DeleteRegistrySubKeyOperation(Key)
            };
        }


        public void VerifyOperationResults()
        {
            if (Key.Exists == false && StopOnErrors)
            {

                // Only thrown while errors stop the run. With IgnoreErrors set, a missing key
                // passes.
                throw new DriverOperationException($"The {Key} key doesn't exist (it should be created)");
            }
        }
    }
}
