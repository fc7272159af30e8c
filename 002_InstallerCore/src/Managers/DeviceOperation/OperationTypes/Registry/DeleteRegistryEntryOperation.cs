/*
 * Removes one named value from a registry key. The name comes either from a string or from a
 * RegistryEntry, and EntryName resolves it. RunAsync treats a missing key as success and reports
 * other failures as results. GetReverseOperations reads the live registry value when it is called,
 * so it must run before RunAsync deletes that value for reversal to restore anything. Verification
 * fails only if the value is still present.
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
    /// An operation to delete a registry entry.
    /// It can delete entry by its name, entry instance itself, or by a global mask.
    /// </summary>
    public class DeleteRegistryEntryOperation : RegistryOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall, IVerifiableOperation
    {
        /// <summary>
        /// Each constructor sets exactly one of these two fields. EntryName prefers the string
        /// name.
        /// </summary>
        private readonly RegistryEntry _entry;
        private readonly string _entryName;

        public DeleteRegistryEntryOperation(RegistryKey registryKey, RegistryEntry entry)
        {
            Key = registryKey;
            _entry = entry ?? throw new ArgumentNullException(nameof(entry));
            // An entry without a name is refused here, so EntryName never reaches its throw for
            // this constructor.
            if (entry.EntryName == null)
            {
                throw new ArgumentException("The specified entry is NULL.");
            }
        }

        public DeleteRegistryEntryOperation(RegistryKey registryKey, string entryName)
        {
            Key = registryKey;
            _entryName = entryName ?? throw new ArgumentNullException(nameof(entryName));
        }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_DeleteRegistryEntryDescription, EntryName, Key);

        public override string OperationLoggerDescription =>
            $"Delete \"{EntryName}\" registry entry in {Key}";

        public bool DisallowToRunAsReverse { get; }

        /// <summary>
        /// Throws only if neither field holds a name, which neither constructor allows.
        /// </summary>
        private string EntryName => _entryName ?? _entry?.EntryName ?? throw new InvalidOperationException($"The {nameof(EntryName)} has not been set.");

        public override async Task<IOperationResult> RunAsync()
        {
            // A missing key counts as already deleted. The result is Success, but the operation is
            // not marked as executed.
            if (Key.Exists == false)
            {
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }

            try
            {
                await Key.DeleteEntryAsync(EntryName).ConfigureAwait(false);
                OperationHasBeenExecuted = true;
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (Exception e)
            {
                string resultLogMessage = $"Problem with deleting the {EntryName} entry in {Key}. Reason: {e.Message}.";
                return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                    RebootType.NoReboot, resultLogMessage);
            }
        }

        public void VerifyOperationResults()
        {
            // Throws only when the key and the value both still exist and errors stop the run.
            if (Key.Exists && Key.EntryExists(EntryName) && StopOnErrors)
            {
                throw new DriverOperationException($"The {EntryName} entry in the {Key} still exist (it shouldn't)");
            }
        }

        /// <summary>
        /// Captures the value as it is now. Called after the deletion, it finds nothing and returns
        /// an empty list.
        /// </summary>
        public IList<DriverOperation> GetReverseOperations()
        {
            var ri = new List<DriverOperation>();

            // If the entry doesn't exists right now, there's nothing we can do about it.
            if (Key.EntryExists(EntryName) == false)
            {
                return ri;
            }

            // Getting the current entry value which we could save and restore.
            RegistryEntry actualEntry = Key.GetEntryWithExistingValue(EntryName);
            // Recreating from the captured value also recreates the key if it is gone, since
            // CreateRegistryEntryOperation creates missing keys itself.
            var createEntryOperation = new CreateRegistryEntryOperation(Key, actualEntry);
            ri.Add(createEntryOperation);

            return ri;
        }
    }
}
