using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Installer.Core.Models.InfReader.Directives;

namespace Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry
{
    /// <summary>
    /// One line of an add-registry section, read by position:
    /// reg-root, [subkey], [value-entry-name], [flags], [value] [, value]...
    /// For example <c>HKR,,InstallDrvType,%REG_DWORD%,0</c>.
    /// </summary>
    public class AddRegistryEntry
    {
        /// <summary>
        /// Flag values of the registry type names INF files use as string tokens.
        /// </summary>
        private static readonly IDictionary<string, int> RegistryTypeFlags = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "REG_SZ", 0x00000000 },
            { "REG_BINARY", 0x00000001 },
            { "REG_MULTI_SZ", 0x00010000 },
            { "REG_EXPAND_SZ", 0x00020000 },
            { "REG_DWORD", 0x00010001 },
            { "REG_NONE", 0x00020001 },
        };

        private readonly DirectiveBase _directive;

        public AddRegistryEntry(DirectiveBase directive)
        {
            _directive = directive ?? throw new ArgumentNullException(nameof(directive));
        }

        /// <summary>
        /// HKCR, HKCU, HKLM, HKU or HKR (relative to the device's key).
        /// </summary>
        public string? RegRoot => GetField(0);

        public string? SubKey => GetField(1);

        public string? ValueEntryName => GetField(2);

        /// <summary>
        /// The flags field as a number: hexadecimal with 0x, decimal without, or a %REG_xxx%
        /// token. Null when the field is empty or cannot be read.
        /// </summary>
        public int? Flags => ParseFlags(GetField(3));

        /// <summary>
        /// Every field from the fifth on.
        /// </summary>
        public ICollection<string> Values => _directive.Values.Skip(4).Select(Unquote).ToList();

        public override string ToString()
        {
            string path = string.Join("\\", new[] { RegRoot, SubKey, ValueEntryName }.Where(part => !string.IsNullOrEmpty(part)));

            return Values.Count == 0 ? path : $"{path} = {string.Join(",", Values)}";
        }

        private static int? ParseFlags(string? flags)
        {
            if (string.IsNullOrEmpty(flags))
            {
                return null;
            }

            if (flags.Length > 2 && flags.StartsWith('%') && flags.EndsWith('%'))
            {
                return RegistryTypeFlags.TryGetValue(flags.Trim('%'), out int typeFlag) ? typeFlag : null;
            }

            if (flags.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(flags.AsSpan(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int hexFlags) ? hexFlags : null;
            }

            return int.TryParse(flags, NumberStyles.Integer, CultureInfo.InvariantCulture, out int decimalFlags) ? decimalFlags : null;
        }

        private string? GetField(int index) => Unquote(_directive.Values.ElementAtOrDefault(index));

        /// <summary>
        /// Fields may be written in double quotes; the quotes are not part of the value.
        /// </summary>
        private static string? Unquote(string? field) => field?.Trim().Trim('"');
    }
}
