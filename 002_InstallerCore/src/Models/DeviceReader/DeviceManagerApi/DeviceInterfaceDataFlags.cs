using System;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    /// <summary>
    /// Each value is a distinct bit, so several can be set together; test them with masks or
    /// HasFlag.
    /// </summary>
    [Flags]
    public enum DeviceInterfaceDataFlags
    {
        /// <summary>
        /// The currently Active one.
        /// </summary>
        Active = 0x00000001,

        /// <summary>
        /// The default interface.
        /// </summary>
        Default = 0x00000002,

        /// <summary>
        /// The removed interface.
        /// </summary>
        Removed = 0x00000004,
    }
}
