/*
 * Exception thrown by RegistryKey reads when an entry is missing, unreadable or of an unexpected
 * kind.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public class RegistryEntryException : Exception
    {
        public RegistryEntryException() : base() { }

        public RegistryEntryException(string message) : base(message) { }

        public RegistryEntryException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// A call with two strings binds here and not to the message-and-inner-exception overload,
        /// so the message names the entry and wraps the details.
        /// </summary>
        public RegistryEntryException(string registryEntryName, string details) : base($"Registry entry exception for the '{registryEntryName}' entry. Details: {details}.") { }
    }
}
