/*
 * Writes a Programs and Features style uninstall entry as a set of values under a subkey of
 * HKEY_LOCAL_MACHINE's Uninstall key, in the chosen registry view. RunAsync calls
 * GetRegistryEntriesOperationsAsync, which first creates the subkey through a
 * CreateRegistrySubKeyOperation. It then maps each value from GetRegistryEntriesToBeSet to a
 * CreateRegistryEntryOperation, and RunAsync runs those one by one. The subkey path is rebuilt
 * from RegistryKeyNameForUninstallation on every access, so RunAsync and GetReverseOperations only
 * address the same key if that name is unchanged between them. Any exception that escapes becomes
 * FailureButContinue, and reversal deletes the whole subkey with its values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry;
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using RegistryKey = Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key.RegistryKey;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Registry
{
    /// <summary>
    /// A helper operation class to create an entry in Programs and Features. It's a rather simple and limited implementation. Probably enough for most of our cases, though.
    /// </summary>
    public class AddUninstallEntryOperation : DriverOperation, IReversibleOperationOnFailure, IReversibleOperationOnUninstall
    {
        public AddUninstallEntryOperation(string registryKeyNameForUninstallation, string displayName,
            RegistryKey.RegistryView registryView = RegistryKey.RegistryView.Default)
        {
            // The format check runs before the null check below, so it sees the raw argument, null
            // included. A failed check only logs a warning and construction goes on.
            if (UninstallationKeyValidator.VerifyKeyName(registryKeyNameForUninstallation) == false)
            {
                Logger.Warning($"Incorrect registry key name format (\"{registryKeyNameForUninstallation}\") for the uninstall entry operation. " +
                                 $"Correct key example: {UninstallationKeyValidator.CorrectKeyFormatExample}.");
            }
            RegistryKeyNameForUninstallation = registryKeyNameForUninstallation ??
                                               throw new ArgumentNullException(nameof(registryKeyNameForUninstallation));
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            // Both the forward key and the reverse key are built with this view, so they point to
            // the same registry location.
            _registryView = registryView;
        }

        public override string OperationUiDescription =>
            string.Format(CultureInfo.InvariantCulture, Lang.OperationExecutor_AddUninstallEntryDescription, DisplayName ?? "NULL");

        public override string OperationLoggerDescription =>
            "Add uninstall entry for \"" + (DisplayName ?? "NULL") + "\"";

        /// <summary>
        /// The setter lets the name change after construction. The subkey path reads it on each
        /// access.
        /// </summary>
        public string RegistryKeyNameForUninstallation { get; set; }

        /// <summary>
        /// Using other parameters with the <see cref="Version"/> prefix is strongly advised. 
        /// </summary>
        public string DisplayName { get; set; }

        public string DisplayMui { get; set; }

        public string UninstallationCommand { get; set; }

        public string Location { get; set; }

        public uint EstimatedSize { get; set; }

        public string Publisher { get; set; }

        public string Icon { get; set; }

        public bool Modifiable { get; set; }

        public bool Repairable { get; set; }

        public Version Version { get; set; }

        public bool DisallowToRunAsReverse { get; set; }

        protected RebootType RebootType => RebootType.NoReboot;

        private readonly RegistryKey.RegistryView _registryView;

        /// <summary>
        /// Rebuilt on every access from the current key name.
        /// </summary>
        private string UninstallationSubkeyPath => @"SOFTWARE\" +
                                                   "Microsoft\\" +
                                                   @"Windows\" +
                                                   @"CurrentVersion\" +
                                                   @"Uninstall\" +
                                                   @$"\{RegistryKeyNameForUninstallation}";

        /// <summary>
        /// Takes the number after the last comma of DisplayMui, e.g. "x,1031" gives 1031; with no
        /// comma or a non-numeric tail it falls back to 1033. An unset DisplayMui also gives
        /// 1033.
        /// </summary>
        private int LanguageId
        {
            get
            {
                // A null DisplayMui makes the expression null, and null != true holds, so the null
                // case takes the fallback too.
                if (DisplayMui?.Contains(",", StringComparison.OrdinalIgnoreCase) != true)
                {
                    return Constants.EnglishLanguageId;
                }

                // Split keeps every comma-separated piece and only the last one is used, so
                // "a,b,1031" gives 1031.
                string[] splitted = DisplayMui.Split(",");
                string last = splitted.Last();
                // An empty tail such as "x," is rejected before parsing.
                if (string.IsNullOrWhiteSpace(last) == false && int.TryParse(last, out int languageId))
                {
                    return languageId;
                }

                return Constants.EnglishLanguageId;
            }
        }

        public override async Task<IOperationResult> RunAsync()
        {
            try
            {
                // The subkey is created inside this await, before any value is written.
                IEnumerable<CreateRegistryEntryOperation> entryOperations = await GetRegistryEntriesOperationsAsync().ConfigureAwait(false);
                // Each entry operation reports failure through its returned result rather than by
                // throwing. This loop does not read those results, so later values are still
                // written after one fails.
                foreach (CreateRegistryEntryOperation entryOperation in entryOperations)
                {
                    await entryOperation.RunAsync().ConfigureAwait(false);
                }

                OperationHasBeenExecuted = true; // Won't revert itself, but mark it as executed just in case.
                return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType, LoggerMessageOnSuccess);

            }
            catch (Exception e)
            {
                // This class has no IgnoreErrors, so a failure here is always FailureButContinue,
                // never fatal.
                string resultLogMessage = "Something went wrong while executing \"AddUninstallEntryOperation\" " +
                                          "operation. Reason: " + e.Message;
                return ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue, RebootType.NoReboot, resultLogMessage);
            }
        }

        /// <summary>
        /// Public, but calling it creates the subkey as a side effect, even if the returned
        /// operations are never run.
        /// </summary>
        public async Task<IEnumerable<CreateRegistryEntryOperation>> GetRegistryEntriesOperationsAsync()
        {
            var uninstallationKey = new HKeyLocalMachineKey(UninstallationSubkeyPath, _registryView);

            var createRegKeyOperation = new CreateRegistrySubKeyOperation(uninstallationKey);
            await createRegKeyOperation.RunAsync().ConfigureAwait(false);

            // GetRegistryEntriesToBeSet runs immediately, so a null Version throws here at
            // Version.Major. Inside RunAsync's try that becomes FailureButContinue. Only the
            // mapping to operations is deferred until enumeration.
            return GetRegistryEntriesToBeSet()
                .Select(registryEntry => new CreateRegistryEntryOperation(uninstallationKey, registryEntry));
        }

        /// <summary>
        /// The delete operation's default deletes the key even when it is not empty, so every value
        /// under it goes, including values not written here.
        /// </summary>
        public IList<DriverOperation> GetReverseOperations()
        {
            var uninstallationKey = new HKeyLocalMachineKey(UninstallationSubkeyPath, _registryView);
            return new List<DriverOperation>
            {
                // Delete the subkey which contains all the values (entries).
                new DeleteRegistrySubKeyOperation(uninstallationKey)
            };
        }

        #region Helpers

        /// <summary>
        /// Version.Major and Version.Minor need Version set first.
        /// </summary>
        private IList<RegistryEntry> GetRegistryEntriesToBeSet()
        {
            // NoModify and NoRepair store the inverse of Modifiable and Repairable. With both left
            // false, the entry marks the product as neither modifiable nor repairable. Unset
            // string properties still produce entries.
            return new List<RegistryEntry>
            {
                new StringRegistryEntry("DisplayName", DisplayName),
                new DwordRegistryEntry("EstimatedSize", EstimatedSize),
                new StringRegistryEntry("Publisher", Publisher),
                new DwordRegistryEntry("NoModify", !Modifiable),
                new DwordRegistryEntry("NoRepair", !Repairable),
                new StringRegistryEntry("InstallLocation", Location),
                new DwordRegistryEntry("Version", Version),
                new DwordRegistryEntry("VersionMajor", Version.Major),
                new DwordRegistryEntry("VersionMinor", Version.Minor),
                new StringRegistryEntry("DisplayVersion", Version),
                new DwordRegistryEntry("Language", LanguageId),
                new StringRegistryEntry("UninstallString", UninstallationCommand),
                new StringRegistryEntry("DisplayIcon", Icon)
            };
        }
        #endregion
    }
}
