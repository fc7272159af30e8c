/*
 * Wraps a named DWORD registry value, storing int, uint, bool and Version inputs as one long so
 * that each can be written or printed the same way.
 */
using System;
using System.Globalization;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public class DwordRegistryEntry : RegistryEntry
    {
        public DwordRegistryEntry(string entryName)
         : base(entryName)
        {
            EntryValue = 0;
        }

        public DwordRegistryEntry(string entryName, int entryValue)
            : base(entryName)
        {
            EntryValue = entryValue;
        }

        public DwordRegistryEntry(string entryName, uint entryValue)
            : base(entryName)
        {
            EntryValue = entryValue;
        }

        /// <summary>
        /// True maps to 1 and false to 0. A call with only a name binds to the one-argument
        /// constructor, because C# prefers overloads without omitted optional parameters; both give
        /// 0.
        /// </summary>
        public DwordRegistryEntry(string entryName, bool entryValue = false)
            : base(entryName)
        {
            EntryValue = (entryValue ? 1 : 0);
        }

        public DwordRegistryEntry(string entryName, Version entryValue)
           : base(entryName)
        {
            // RegistryDwordValueConverter returns 0 for a null Version or for 0.0.
            EntryValue = RegistryDwordValueConverter.ConvertVersionToDwordValue(entryValue);
        }

        /// <summary>
        /// A long keeps the full uint range positive, so uint 4294967295 is stored as 4294967295
        /// and not as -1.
        /// </summary>
        public long EntryValue { get; }

        public override string GetValueAsString()
        {
            return EntryValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
