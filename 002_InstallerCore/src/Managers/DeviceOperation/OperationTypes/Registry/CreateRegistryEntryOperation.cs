/*
 * Writes one value into a registry key and creates the key first when it is missing. RunAsync
 * reports key creation or value writing failures as results, not exceptions, and StopOnErrors
 * picks the severity. Reversal deletes the same named value, and verification requires both the
 * key and the value to exist afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Registry
{
    /// <summary>
    /// An operation to create registry entry. 
    /// It creates <see cref="RegistryEntry"/> but without support for global masks yet.
    /// </summary>
    public class CreateRegistryEntryOperation : RegistryOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall, IVerifiableOperation
    {
        /// <summary>
        /// Both arguments are required. The descriptions and every step dereference them.
        /// </summary>
        public CreateRegistryEntryOperation(RegistryKey registryKey, RegistryEntry entryToSet)
        {
            Key = registryKey ?? throw new ArgumentNullException(nameof(registryKey));
            RegistryEntryToSet = entryToSet ?? throw new ArgumentNullException(nameof(entryToSet));
        }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_CreateRegistryEntryDescription, RegistryEntryToSet.EntryName, Key);

        public override string OperationLoggerDescription =>
            $"Create \"{RegistryEntryToSet.EntryName}\" registry entry in \"{Key}\"";
        
        public bool DisallowToRunAsReverse { get; set; }

        // We don't need any more entries.
        public RegistryEntry RegistryEntryToSet { get; }

        public override async Task<IOperationResult> RunAsync()
        {
            // If creating the key fails, RunAsync returns at once and no value write is attempted.
            if (Key.Exists == false)
            {
                try
                {
                    await Key.CreateAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    string resultLogMessage = $"Problem with creating a {Key} key. Reason: {e.Message}.";
                    return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                        RebootType.NoReboot, resultLogMessage);
                }
            }

            try
            {
                await Key.SetEntryValueAsync(RegistryEntryToSet).ConfigureAwait(false);
                // Set only after the value is written. If the key was created but the write
                // failed, the operation stays unexecuted.
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (Exception e)
            {
                string resultLogMessage = $"Problem with setting the {RegistryEntryToSet.EntryName} entry in the {Key}. Reason: {e.Message}.";
                return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                    RebootType.NoReboot, resultLogMessage);
            }
        }

        /// <summary>
        /// Only the value is removed on reversal. A key that RunAsync created stays in place.
        /// </summary>
        public IList<DriverOperation> GetReverseOperations()
        {
            return new List<DriverOperation>
            {
                new DeleteRegistryEntryOperation(Key, RegistryEntryToSet),
            };
        }


        public void VerifyOperationResults()
        {
            // With IgnoreErrors set, verification never throws, even when the key or value is
            // missing.
            if ((Key.Exists == false || Key.EntryExists(RegistryEntryToSet.EntryName) == false) && StopOnErrors)
            {
                throw new DriverOperationException($"The {RegistryEntryToSet.EntryName} entry in the {Key} has not been created");
            }
        }
    }
}
