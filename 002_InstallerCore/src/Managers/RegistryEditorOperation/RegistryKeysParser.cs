/*
 * Converts INF AddReg entries into values for registry writes. `ConvertFlagToRegistryValueKind`
 * maps the decimal flags field to a `RegistryValueKind`. `ConvertToRegistryKeyObject` uses that
 * kind to shape the entry's string values into a byte array, int, string or string array. Both log
 * parse errors, returning null or `Unknown` in that case.
 */
using Installer.Core.Models.InfReader.Sections;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Installer.Core.Managers.RegistryEditorOperation
{
    public static class RegistryKeysParser
    {
        public static object ConvertToRegistryKeyObject(AddRegistryEntry registryEntry)
        {
            try
            {
                if (registryEntry == null)
                {
                    throw new ArgumentNullException(nameof(registryEntry));
                }

                RegistryValueKind flagRegKind = ConvertFlagToRegistryValueKind(registryEntry.Flags?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
                ICollection<string> entryValues = registryEntry.Values;

                switch (flagRegKind)
                {
                    case RegistryValueKind.Binary:
                        // Binary entries are hex byte strings, returned as an array of bytes.
                        return entryValues.Select(value => Convert.ToByte(value.Trim(), 16)).ToArray();
                    case RegistryValueKind.DWord:
                        // A DWORD needs exactly one value; zero or several values break out of the
                        // switch and return null. A value starting with "0x" is converted in
                        // `PrefixedNumberBase`, while any other value is parsed as decimal, so
                        // "10" gives 10.
                        if (entryValues.Count == 1)
                        {
                            return entryValues.ElementAtOrDefault(0).StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                                ? Convert.ToInt32(entryValues.ElementAt(0), Models.InfReader.Sections.Constants.PrefixedNumberBase)
                                : int.Parse(entryValues.ElementAtOrDefault(0), NumberFormatInfo.InvariantInfo);
                        }
                        break;
                    case RegistryValueKind.ExpandString:
                        // Values are joined with single spaces, so "a" and "b" become "a b". The
                        // same applies to `String` below.
                        return string.Join(" ", entryValues);
                    case RegistryValueKind.MultiString:
                        // Each value becomes one element of the multi-string array, in the entry's
                        // order.
                        return entryValues.ToArray();
                    case RegistryValueKind.String:
                        return string.Join(" ", entryValues);
                    // `None` and `Unknown` kinds return the boolean false as the value, not null.
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// A null flag gives `Unknown`, while an empty string counts as 0 and gives `String`. The
        /// flag is parsed as decimal only, so a text such as "0x10001" throws, is logged, and gives
        /// `Unknown`.
        /// </summary>
        public static RegistryValueKind ConvertFlagToRegistryValueKind(string flag)
        {
            try
            {
                if (flag != null)
                {
                    // The mask keeps bit 0 and the high 16 bits. For example, 65539 (0x00010003)
                    // masks to 0x00010001, which gives `DWord`.
                    int parsedFlag = flag.Length == 0 ? 0 : int.Parse(flag, NumberFormatInfo.InvariantInfo);

                    // Only the type part counts (FLG_ADDREG_TYPE_MASK); modifier bits such as
                    // FLG_ADDREG_NOCLOBBER or FLG_ADDREG_64BITKEY are dropped.
                    switch (parsedFlag & unchecked((int)0xFFFF0001))
                    {
                        case 0x00000001: { return RegistryValueKind.Binary; }     // REG_BINARY type.
                        case 0x00010001: { return RegistryValueKind.DWord; }      // REG_DWORD type.
                        case 0x00020000: { return RegistryValueKind.ExpandString; }
                        case 0x00010000: { return RegistryValueKind.MultiString; }
                        case 0x00020001: { return RegistryValueKind.None; }
                        case 0x00000000: { return RegistryValueKind.String; }     // Empty value (0x00000000 REG_SZ type).
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Any masked value missing from the table, such as 0x00030000, ends up here too.
            return RegistryValueKind.Unknown;
        }
    }
}
