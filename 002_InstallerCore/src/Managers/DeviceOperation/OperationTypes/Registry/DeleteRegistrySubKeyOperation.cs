/*
 * Deletes a registry subkey and snapshots its values just before deletion, so reversal can
 * recreate the key and refill it. With deleteKeyIfNotEmpty false, a key that holds values is left
 * alone, yet the result is still Success. Reverse operations exist only after DeleteKeyAsync has
 * taken the snapshot: the key is recreated first when missing, followed by one entry creation per
 * saved value. Failures come back as FatalFailure or FailureButContinue through StopOnErrors.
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
    /// An operation to delete registry subkey (registry "folder").
    /// </summary>
    public class DeleteRegistrySubKeyOperation : RegistryOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall, IVerifiableOperation
    {
        /// <summary>
        /// True by default, so the key is deleted whether or not it holds values.
        /// </summary>
        private readonly bool _deleteIfNotEmpty;
        /// <summary>
        /// Stays null until DeleteKeyAsync runs. It is filled before the delete call, so it is set
        /// even if that delete then throws.
        /// </summary>
        private IList<RegistryEntry> _backupEntries;

        public DeleteRegistrySubKeyOperation(RegistryKey registryKey, bool deleteKeyIfNotEmpty = true)
        {
            Key = registryKey;
            _deleteIfNotEmpty = deleteKeyIfNotEmpty;
        }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_DeleteRegistrySubKeyDescription, Key.SubKeyName);

        public override string OperationLoggerDescription =>
            "Delete \"" + Key.SubKeyName + "\" registry key";

        public bool DisallowToRunAsReverse { get; set; }

        public override async Task<IOperationResult> RunAsync()
        {
            try
            {
                // With values present and _deleteIfNotEmpty false, nothing is deleted and the
                // operation is not marked executed. If errors stop the run, verification then
                // throws because the key still exists.
                if (Key.ContainsAnyEntries())
                {
                    if (_deleteIfNotEmpty)
                    {
                        await DeleteKeyAsync().ConfigureAwait(false);
                        OperationHasBeenExecuted = true;
                    }
                }
                else
                {
                    await DeleteKeyAsync().ConfigureAwait(false);
                    OperationHasBeenExecuted = true;
                }

                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);
            }
            catch (Exception e)
            {
                string resultLogMessage = "Something went wrong while deleting registry sub key. Reason: " + e.Message;
                return ResultHelpers.GetGeneralResult(StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue,
                    RebootType.NoReboot, resultLogMessage);
            }
        }

        public void VerifyOperationResults()
        {
            if (Key.Exists && StopOnErrors)
            {
                throw new DriverOperationException($"The {Key} key still exists (it shouldn't)");
            }
        }

        public IList<DriverOperation> GetReverseOperations()
        {
            var ri = new List<DriverOperation>();
            // Null means DeleteKeyAsync never ran.
            if (_backupEntries == null)
            {
                // This would mean that the registry key hasn't been deleted by us, so we have nothing to restore. Right?
                return ri;
            }

            // The key is added before the entries so it exists when they are written.
            if (Key.Exists == false)
            {
                // We need to recreate the key first.
                ri.Add(new CreateRegistrySubKeyOperation(Key));
            }

            foreach (RegistryEntry entry in _backupEntries)
            {
                ri.Add(new CreateRegistryEntryOperation(Key, entry));
            }

            return ri;
        }

        private async Task DeleteKeyAsync()
        {
            try
            {
                // The snapshot is taken before deletion. If reading it throws, the key is not
                // deleted.
                BackupKeyEntries();
                await Key.DeleteAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Wrapped so that RunAsync's catch reports the key and the reason.
                throw new DriverOperationException($"Problem with deleting the {Key} key. Reason: {e.Message}.", e);
            }
        }

        private void BackupKeyEntries()
        {
            _backupEntries = Key.GetExistingEntries();
        }
    }
}
