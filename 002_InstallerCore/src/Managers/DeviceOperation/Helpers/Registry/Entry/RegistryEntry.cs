/*
 * Base for named registry values: a null or empty name throws ArgumentNullException, and each
 * subclass supplies its value as text through GetValueAsString.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public abstract class RegistryEntry
    {
        protected RegistryEntry(string entryName)
        {
            if (String.IsNullOrEmpty(entryName))
            {
                throw new ArgumentNullException(nameof(entryName));
            }
            EntryName = entryName;
        }

        public string EntryName { get; }

        public abstract string GetValueAsString();
    }
}
