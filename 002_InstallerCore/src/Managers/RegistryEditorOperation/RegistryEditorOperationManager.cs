/*
 * Adds, removes and reads single registry values described by INF AddReg entries for one device.
 * `AddRegistryKeyOpener` reaches the target key, and `RegistryKeysParser` turns the entry's flags
 * and values into a .NET value and `RegistryValueKind`. Each method creates its own opener,
 * disposes the opener and the key before returning, and logs exceptions instead of throwing.
 * Failure is reported as false, or as `default(T)` when reading.
 */
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;
using System;
using System.Globalization;

namespace Installer.Core.Managers.RegistryEditorOperation
{
    public class RegistryEditorOperationManager
    {
        public RegistryEditorOperationManager(IDevice device)
        {
            Device = device;
        }

        public IDevice Device { get; }

        /// <summary>
        /// The target subkey must already exist, because the opener only opens keys and never
        /// creates them; a missing subkey gives false. Success is judged by reading the value back
        /// after the write.
        /// </summary>
        public bool AddRegistryKey(AddRegistryEntry addRegEntry, DDInstallSectionType ddInstallSectionType)
        {
            try
            {
                if (addRegEntry == null)
                {
                    throw new ArgumentNullException(nameof(addRegEntry));
                }

                using var regKeyOpener = new AddRegistryKeyOpener(Device, ddInstallSectionType);
                using RegistryKey regKeyToSet = regKeyOpener.OpenAddRegistryEntryWithWriteAccess(addRegEntry);

                if (regKeyToSet != null)
                {
                    var valueToSet = RegistryKeysParser.ConvertToRegistryKeyObject(addRegEntry);
                    // A null `Flags` becomes an empty string, which the parser maps to `String`.
                    // If the parser returns null, `SetValue` throws, the exception is logged and
                    // false is returned.
                    var valueKindToSet = RegistryKeysParser.ConvertFlagToRegistryValueKind(addRegEntry?.Flags?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
                    regKeyToSet.SetValue(addRegEntry?.ValueEntryName, valueToSet, valueKindToSet);
                }

                // True whenever the named value exists after the write, including when the key
                // opened but nothing needed writing.
                bool isSuccess = regKeyToSet?.GetValue(addRegEntry?.ValueEntryName, null) != null;
                string regKeyInfo = addRegEntry?.ToString();
                Logger.Message(isSuccess ? "The registry key has been added. " + regKeyInfo : "Cannot add registry key. " + regKeyInfo);

                return isSuccess;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// `ValueEntryName` is tried both as a value name on the opened key and as a subkey name. A
        /// plain value with no matching subkey is deleted from the key. If a matching subkey has
        /// values, the value of the same name inside it is deleted, and `DeleteValue` throws when
        /// that value is absent. If the subkey has only subkeys, its whole tree is deleted.
        /// </summary>
        public bool RemoveRegistryKey(AddRegistryEntry addRegEntry, DDInstallSectionType ddInstallSectionType)
        {
            try
            {
                if (addRegEntry == null)
                {
                    throw new ArgumentNullException(nameof(addRegEntry));
                }

                using var regKeyOpener = new AddRegistryKeyOpener(Device, ddInstallSectionType);
                using RegistryKey regKeyWithEntryName = regKeyOpener.OpenAddRegistryEntryWithWriteAccess(addRegEntry);

                if (regKeyWithEntryName != null)
                {
                    using RegistryKey entryValueRegKey = regKeyWithEntryName.OpenSubKey(addRegEntry.ValueEntryName, true);

                    if (entryValueRegKey == null && regKeyWithEntryName.GetValue(addRegEntry.ValueEntryName, null) != null)
                    {
                        regKeyWithEntryName.DeleteValue(addRegEntry.ValueEntryName);
                    }
                    else if (entryValueRegKey?.ValueCount > 0)
                    {
                        entryValueRegKey.DeleteValue(addRegEntry.ValueEntryName);
                    }
                    else if (entryValueRegKey?.SubKeyCount > 0)
                    {
                        regKeyWithEntryName.DeleteSubKeyTree(addRegEntry.ValueEntryName);
                    }

                    string regKeyInfo = addRegEntry.ToString();
                    Logger.Message("The registry key was removed. " + regKeyInfo + ".");
                    // Returns true whenever the key opened without an exception, even if none of
                    // the three branches matched.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached when the key could not be opened or an exception was logged.
            return false;
        }

        /// <returns>Value of chosen registry entry if exists, otherwise default(T).</returns>
        public T ReadRegistryKey<T>(AddRegistryEntry addRegEntry, DDInstallSectionType ddInstallSectionType)
        {
            try
            {
                if (addRegEntry == null)
                {
                    throw new ArgumentNullException(nameof(addRegEntry));
                }

                using var regKeyOpener = new AddRegistryKeyOpener(Device, ddInstallSectionType);
                using RegistryKey regKeyWithEntryName = regKeyOpener.OpenAddRegistryEntryWithReadonlyAccess(addRegEntry);
                // Null when the key or the named value is missing, in which case `default(T)` is
                // returned.
                object regKeyValue = regKeyWithEntryName?.GetValue(addRegEntry.ValueEntryName, null);

                if (regKeyValue != null)
                {
                    // This is an unboxing cast, so T must match the stored type exactly. A DWORD
                    // stored as int reads with T = int, but T = long throws
                    // `InvalidCastException`, which is logged and gives `default(T)`.
                    return (T)regKeyValue;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return default;
        }
    }
}
