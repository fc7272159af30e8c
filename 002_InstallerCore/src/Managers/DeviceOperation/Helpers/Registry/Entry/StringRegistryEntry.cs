/*
 * Holds a named string registry value; a Version is stored in its dotted text form, such as 1.2.3,
 * and a null Version becomes an empty string.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public class StringRegistryEntry : RegistryEntry
    {
        public StringRegistryEntry(string entryName, string entryValue = "")
            : base(entryName)
        {
            // Called with only a name, the value is an empty string; an explicit null is kept, so
            // GetValueAsString then returns null.
            EntryValue = entryValue;
        }

        public StringRegistryEntry(string entryName, Version entryValue)
          : base(entryName)
        {
            if (entryValue == null)
            {
                EntryValue = String.Empty;
                return;
            }

            EntryValue = entryValue.ToString();
        }

        public string EntryValue { get; }

        public override string GetValueAsString()
        {
            return EntryValue;
        }
    }
}
