/*
 * Wraps one subkey path under a chosen hive and view, reopening the root hive through GetRootHive
 * on every call instead of keeping a handle between calls. CreateAsync, DeleteAsync and
 * DeleteEntryAsync run their blocking registry call on the thread pool. SetEntryValueAsync creates
 * the key when it is missing and then writes synchronously. Reads go through GetSubKey, and the
 * typed getters check the name, presence and kind before converting, throwing
 * RegistryEntryException on a mismatch. The nested RegistryView enum is mapped to the platform
 * view, and the hive is mapped to a short prefix used by ToString.
 */
using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key
{
    public abstract class RegistryKey
    {
        /// <summary>
        /// Covers all three members of the nested enum; GetRootHive indexes this map directly.
        /// </summary>
        private readonly Dictionary<RegistryView, Microsoft.Win32.RegistryView> _registryViewAssignments = new Dictionary<RegistryView, Microsoft.Win32.RegistryView>
        {
            {RegistryView.Default, Microsoft.Win32.RegistryView.Default},
            {RegistryView.Registry32Bit, Microsoft.Win32.RegistryView.Registry32},
            {RegistryView.Registry64Bit, Microsoft.Win32.RegistryView.Registry64}
        };

        /// <summary>
        /// A hive that is not listed here, such as Users, makes GetHiveAsStr and ToString throw
        /// NotSupportedException.
        /// </summary>
        private readonly Dictionary<RegistryHive, string> _hiveNames = new Dictionary<RegistryHive, string>
        {
            {RegistryHive.LocalMachine, "HKLM"},
            {RegistryHive.CurrentUser, "HKCU"},
            {RegistryHive.ClassesRoot, "HKCR"}
        };

        /// <summary>
        /// The subkey path is not validated here; a null or empty path turns CreateAsync and
        /// DeleteAsync into no-ops.
        /// </summary>
        protected RegistryKey(string subKey, RegistryHive regHive, RegistryView regView)
        {
            RegHive = regHive;
            RegView = regView;
            SubKeyName = subKey;
        }

        /// <summary>
        /// Looks the subkey up read-only under a freshly opened root; true when OpenSubKey finds
        /// it.
        /// </summary>
        public bool Exists
        {
            get
            {
                using var hive = GetRootHive();
                return hive.OpenSubKey(SubKeyName) != null;
            }
        }

        public string SubKeyName { get; }

        protected RegistryHive RegHive { get; }

        protected RegistryView RegView { get; }

        /// <summary>
        /// Does nothing for an empty path or a key that already exists; CreateSubKey also creates
        /// any missing parent keys on the path.
        /// </summary>
        public async Task CreateAsync()
        {
            if (string.IsNullOrEmpty(SubKeyName) || Exists)
            {
                return;
            }

            await Task.Run(() =>
            {
                using var rootHive = GetRootHive();
                rootHive.CreateSubKey(SubKeyName);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// DeleteSubKeyTree removes the key together with all its subkeys and values; a missing key
        /// returns without error.
        /// </summary>
        public async Task DeleteAsync()
        {
            if (string.IsNullOrEmpty(SubKeyName) || !Exists)
            {
                return;
            }

            await Task.Run(() =>
            {
                using var rootHive = GetRootHive();
                rootHive.DeleteSubKeyTree(SubKeyName);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The existence check runs on the calling thread, and only DeleteValue goes to the pool.
        /// Because EntryExists throws when the subkey is missing, deleting from an absent key
        /// throws InvalidOperationException instead of returning.
        /// </summary>
        public async Task DeleteEntryAsync(string entryName)
        {
            if (string.IsNullOrEmpty(entryName) || !EntryExists(entryName))
            {
                return;
            }

            await Task.Run(() =>
            {
                using Microsoft.Win32.RegistryKey key = GetSubKey();
                key.DeleteValue(entryName);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Not async, so a null entry throws right away instead of returning a faulted task.
        /// </summary>
        public Task DeleteEntryAsync(RegistryEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }
            return DeleteEntryAsync(entry.EntryName);
        }

        /// <summary>
        /// The key is created before the type switch, so an unsupported entry still leaves a new,
        /// empty key behind.
        /// </summary>
        public async Task SetEntryValueAsync(RegistryEntry entryToSet)
        {
            if (!Exists)
            {
                await CreateAsync().ConfigureAwait(false);
            }

            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            if (subKey == null)
            {
                throw new InvalidOperationException("Cannot set entry value. The SubKey is NULL. RegistryEntry = " + (entryToSet?.ToString() ?? "NULL"));
            }

            // Only string and DWORD entries are written; a BinaryRegistryEntry, or a null entry
            // that no type pattern matches, reaches the default branch and throws
            // ArgumentException.
            switch (entryToSet)
            {
                case StringRegistryEntry stringEntry:
                    subKey.SetValue(stringEntry.EntryName, stringEntry.EntryValue, Microsoft.Win32.RegistryValueKind.String);
                    break;
                case DwordRegistryEntry dwordEntry:
                    subKey.SetValue(dwordEntry.EntryName, dwordEntry.EntryValue, Microsoft.Win32.RegistryValueKind.DWord);
                    break;
                default:
                    throw new ArgumentException("Unsupported registry entry type");
            }
        }

        /// <summary>
        /// Returns false both when the key is missing, because GetSubKey returns null, and when the
        /// key has no values.
        /// </summary>
        public bool ContainsAnyEntries()
        {
            using Microsoft.Win32.RegistryKey key = GetSubKey();
            return Exists && (key?.GetValueNames().Any() ?? false);
        }

        public bool EntryExists(string entryName)
        {
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            if (subKey == null)
            {
                throw new InvalidOperationException("The SubKey for " + entryName + " is NULL.");
            }
            // Matches the whole name, ignoring case as the registry does.
            return (Exists && subKey.GetValueNames().Any(entry => entry.Equals(entryName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// A null entry gives false here, unlike DeleteEntryAsync(RegistryEntry), which throws for
        /// it.
        /// </summary>
        public bool EntryExists(RegistryEntry entry)
        {
            if (entry == null)
            {
                return false;
            }
            return EntryExists(entry.EntryName);
        }

        /// <summary>
        /// The order is name check, read, presence check, kind check, conversion.
        /// VerifyEntryEntryName throws before the read when the key cannot be opened, so the later
        /// unguarded GetValue always has a key. Only the String kind passes, so ExpandString and
        /// MultiString values are rejected.
        /// </summary>
        public string GetStringEntry(string entryName)
        {
            VerifyEntryEntryName(entryName);
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            var entryValue = subKey.GetValue(entryName);
            VerifyEntryEntryValue(entryName, entryValue);
            VerifyEntryType(entryName, Microsoft.Win32.RegistryValueKind.String);

            return Convert.ToString(entryValue, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Follows the same sequence as GetStringEntry but requires the DWord kind, so QWord values
        /// are rejected; the registry returns DWord data as an int.
        /// </summary>
        public int GetDwordEntry(string entryName)
        {
            VerifyEntryEntryName(entryName);
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            var entryValue = subKey?.GetValue(entryName);
            VerifyEntryEntryValue(entryName, entryValue);
            VerifyEntryType(entryName, Microsoft.Win32.RegistryValueKind.DWord);

            return Convert.ToInt32(entryValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a typed entry from whatever the registry holds. GetValueKind throws IOException
        /// when the name does not exist, and kinds other than DWord, String and Binary raise
        /// NotSupportedException.
        /// </summary>
        public RegistryEntry GetEntryWithExistingValue(string entryName)
        {
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            if (subKey == null)
            {
                throw new InvalidOperationException("The SubKey for " + entryName + " is NULL.");
            }

            switch (subKey.GetValueKind(entryName))
            {
                case Microsoft.Win32.RegistryValueKind.DWord:
                    var dwordValue = subKey.GetValue(entryName);
                    if (dwordValue == null)
                    {
                        throw new RegistryEntryException("Cannot read registry entry value for: " + entryName);
                    }
                    return new DwordRegistryEntry(entryName, Convert.ToInt32(dwordValue, CultureInfo.InvariantCulture));
                case Microsoft.Win32.RegistryValueKind.String:
                    var stringValue = subKey.GetValue(entryName);
                    if (stringValue == null)
                    {
                        throw new RegistryEntryException("Cannot read registry entry value for: " + entryName);
                    }
                    return new StringRegistryEntry(entryName, stringValue.ToString() ?? string.Empty);
                case Microsoft.Win32.RegistryValueKind.Binary:
                    var binaryValue = subKey.GetValue(entryName);
                    if (binaryValue == null)
                    {
                        throw new RegistryEntryException("Cannot read registry entry value for: " + entryName);
                    }
                    return new BinaryRegistryEntry(entryName, (byte[])binaryValue);
                default:
                    throw new NotSupportedException("Unsupported registry entry type");
            }
        }

        /// <summary>
        /// Returns an empty list when the key is missing. One value of an unsupported kind makes
        /// the whole call throw, because each name goes through GetEntryWithExistingValue, which
        /// also reopens the key for each name.
        /// </summary>
        public IList<RegistryEntry> GetExistingEntries()
        {
            using Microsoft.Win32.RegistryKey key = GetSubKey();
            var entriesWithValues = new List<RegistryEntry>();
            if (key == null)
            {
                return entriesWithValues;
            }
            foreach (var entryName in key.GetValueNames())
            {
                var existingEntry = GetEntryWithExistingValue(entryName);
                entriesWithValues.Add(existingEntry);
            }
            return entriesWithValues;
        }

        /// <summary>
        /// For example, LocalMachine with subkey Software\Example gives HKLM\Software\Example.
        /// </summary>
        public override string ToString()
        {
            return GetHiveAsStr() + "\\" + SubKeyName;
        }

        public string GetHiveAsStr()
        {
            if (!_hiveNames.ContainsKey(RegHive))
            {
                throw new NotSupportedException("Unable to get registry hive name");
            }

            return _hiveNames[RegHive];
        }

        private static void VerifyEntryEntryValue(string entryName, object entryValue)
        {
            if (entryValue == null)
            {
                throw new RegistryEntryException("Entry '" + entryName + "' not found.");
            }
        }

        /// <summary>
        /// Rejects an empty name, or a key that cannot be opened, with RegistryEntryException.
        /// </summary>
        private void VerifyEntryEntryName(string entryName)
        {
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            if (subKey == null || string.IsNullOrEmpty(entryName))
            {
                throw new RegistryEntryException("Entry '" + entryName + "' not found.");
            }
        }

        /// <summary>
        /// Callers run this after the presence check, so GetValueKind is not asked about a missing
        /// name.
        /// </summary>
        private void VerifyEntryType(string entryName, Microsoft.Win32.RegistryValueKind expectedEntryType)
        {
            using Microsoft.Win32.RegistryKey subKey = GetSubKey();
            if (subKey == null || subKey.GetValueKind(entryName) != expectedEntryType)
            {
                throw new RegistryEntryException("The '" + entryName + "' entry is not a string type.");
            }
        }

        /// <summary>
        /// OpenBaseKey applies the mapped view; with Registry32 on 64-bit Windows, paths resolve
        /// into the 32-bit redirected part of the registry.
        /// </summary>
        private Microsoft.Win32.RegistryKey GetRootHive()
        {
            return Microsoft.Win32.RegistryKey.OpenBaseKey(RegHive, _registryViewAssignments[RegView]);
        }

        /// <summary>
        /// Opens the subkey writable, so reads also need write access; returns null when the path
        /// does not exist. The caller owns and disposes the returned key.
        /// </summary>
        private Microsoft.Win32.RegistryKey GetSubKey()
        {
            using Microsoft.Win32.RegistryKey hive = GetRootHive();
            return hive?.OpenSubKey(SubKeyName, true);
        }

        public enum RegistryView
        {
            Default,
            Registry32Bit,
            Registry64Bit
        }
    }
}
