using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

using System;
using System.Collections.Generic;

namespace Installer.Core.Models.DeviceReader.Devices
{
    public interface IDevice
    {
        /// <summary>
        ///  Device Class of the device.
        /// </summary>
        Guid ClassGuid { get; }
        /// <summary>
        /// Path to the INF file of the device driver, obtained from DeviceManagerApi. E.g C:Windows/system32/DriverStore/GRAPHICS....inf
        /// </summary>
        string DeviceDriverInfPath
        {
            get;
        }

        /// <summary>
        /// The Registry Key for the device.
        /// </summary>
        string DriverKey
        {
            get;
        }

        /// <summary>
        /// Device Instance Path obtainable by DeviceManagerApi. E.g PCIVEN_8086&amp;DEV_5932&amp;SUBSYS_06111849&amp;REV_08\3&amp;11583659&amp;0&amp;10
        /// </summary>
        string DeviceInstancePath
        {
            get;
        }

        /// <summary>
        /// Device name to present user with. E.g Intel(R) HD GRAPICS
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Manufacturer of the device.
        /// </summary>
        string Manufacturer
        {
            get;
        }

        /// <summary>
        /// Version of the driver for the device.
        /// </summary>
        string Version
        {
            // Unlike IInfFile.Version this is a string. Parse it before comparing, since string
            // order puts 10.0 below 9.0.
            get;
        }

        /// <summary>
        /// This is the relative path to driver store directory according to the windows system32 directory. E.g system32/DriverStoreFileRepository/igdlh64.inf_amd64_9a79d88765c6106c/
        /// !Does not have to be DRIVERSTORE directory!
        /// </summary>
        string DriverStoreLocationPath
        {
            // The path is relative to system32, not absolute. Join it with the system directory
            // before touching files.
            get;
        }

        /// <summary>
        /// Integral number corresponding to device problem code based on https://docs.microsoft.com/en-us/windows-hardware/drivers/install/device-manager-troubleshooting.
        /// </summary>
        int? DeviceProblemCode
        {
            // Nullable, so null is a separate state from every code, including 0.
            get;
        }

        bool IsIntelDevice
        {
            get;
        }

        /// <summary>
        /// Hardware Id's of the device.
        /// </summary>
        IList<IIdentifier> HardwareIds
        {
            // Each ID is parsed into an IIdentifier, so its Enumerator can be read apart from the
            // rest of the string.
            get;
        }

        /// <summary>
        /// Get the Device Info and Property structure for this device.
        /// Holds the initialized data if the value is retrieved or will initialize them from the system out of the scratch (not a long operation).
        /// </summary>
        /// <returns>Returns the filled structure, which can cast every single information about that device.</returns>
        DeviceInfo GetDeviceInfoData();
    }
}
