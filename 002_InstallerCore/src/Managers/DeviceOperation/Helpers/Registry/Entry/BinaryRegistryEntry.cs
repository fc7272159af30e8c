/*
 * Holds a named registry value as raw bytes and renders it as hyphen-separated hex pairs, such as
 * 0A-FF.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public class BinaryRegistryEntry : RegistryEntry
    {
        public BinaryRegistryEntry(string entryName, byte[] entryValue)
            : base(entryName)
        {
            EntryValue = entryValue;
        }

        public byte[] EntryValue { get; }

        public override string GetValueAsString()
        {
            // A null array makes BitConverter throw ArgumentNullException; an empty array gives an
            // empty string.
            return BitConverter.ToString(EntryValue);
        }
    }
}
