/*
 * Builds an IDevice from a DeviceInfo in two lookups: the device's setup class GUID selects a
 * DeviceSetupClassType, and that type selects a constructor. A GUID missing from the first table
 * falls back to GeneralDevice, and so does a type missing from the second, which also logs a
 * warning. Any failure is logged and yields null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.DeviceReader.Devices.Factory
{
    [SupportedOSPlatform("windows")]
    public class DeviceFactory : IDeviceFactory
    {
        /// <summary>
        /// Guid.Empty maps to Unknown, so a device that reports no class GUID gets an
        /// UnknownDevice. The dictionary is public and mutable, so any change affects creation for
        /// every caller.
        /// </summary>
        public static readonly IDictionary<Guid, DeviceSetupClassType> DeviceSetupClassesDefinitions = new Dictionary<Guid, DeviceSetupClassType>
        {
            {Guid.Empty, DeviceSetupClassType.Unknown},
            {new Guid("{4d36e968-e325-11ce-bfc1-08002be10318}"), DeviceSetupClassType.Display},
            {new Guid("{e2f84ce7-8efa-411c-aa69-97454ca4cb57}"), DeviceSetupClassType.Extension},
            {new Guid("{4d36e96c-e325-11ce-bfc1-08002be10318}"), DeviceSetupClassType.Media},
            {new Guid("{5c4c3332-344d-483c-8739-259e934c9cc8}"), DeviceSetupClassType.SoftwareComponent},
            {new Guid("{4d36e97d-e325-11ce-bfc1-08002be10318}"), DeviceSetupClassType.System},
            {new Guid("{88BAE032-5A81-49f0-BC3D-A4FF138216D6}"), DeviceSetupClassType.USBDevice}
        };

        /// <summary>
        ///     Supported setup class types and associated functions to create device instances.
        /// </summary>
        private static readonly IDictionary<DeviceSetupClassType, Func<DeviceInfo, IDevice>>
            DeviceCreationDefinitions =
                new Dictionary<DeviceSetupClassType, Func<DeviceInfo, IDevice>>
                {
                    {DeviceSetupClassType.Display, deviceInfo => new DisplayDevice(deviceInfo)},
                    {DeviceSetupClassType.Unknown, deviceInfo => new UnknownDevice(deviceInfo)},
                    {DeviceSetupClassType.Media, deviceInfo => new MediaDevice(deviceInfo)}
                };

        /// <summary>
        /// Serves both unlisted GUIDs and listed types that have no constructor entry.
        /// </summary>
        private static readonly Func<DeviceInfo, IDevice> DefaultCreationFunc =
            deviceInfo => new GeneralDevice(deviceInfo);

        public async Task<IDevice> CreateDeviceAsync(DeviceInfo deviceInfo)
        {
            try
            {
                // The lookup runs on the thread pool, and ConfigureAwait(false) lets the
                // continuation resume without the captured context.
                var createFunc = await Task.Run(() => GetDeviceCreationFunc(deviceInfo)).ConfigureAwait(false);
                // A null result means GetDeviceCreationFunc caught an exception, for example from
                // a null deviceInfo. This throw is caught below and logged, and null is returned.
                if (createFunc == null)
                    throw new InvalidOperationException("The creation function is NULL.");
                return createFunc?.Invoke(deviceInfo);
            }
            catch (Exception ex)
            {
                // Also catches exceptions thrown by the device constructors. The message reads
                // Description, which may query the device's properties.
                Logger.Exception(ex,
                    $"Something went wrong while creating device. Device name = \"{deviceInfo?.Description ?? "NULL"}\", Guid = \"{deviceInfo?.ClassGuid.ToString() ?? "NULL"}\".");
            }

            return null;
        }

        private static Func<DeviceInfo, IDevice> GetDeviceCreationFunc(DeviceInfo deviceInfo)
        {
            try
            {
                if (deviceInfo == null) throw new ArgumentNullException(nameof(deviceInfo));
                var guid = deviceInfo.ClassGuid;
                if (!DeviceSetupClassesDefinitions.ContainsKey(guid))
                    // Use default device creation method
                    return DefaultCreationFunc;
                var deviceSetupClassType = DeviceSetupClassesDefinitions[guid];

                // For example, a device whose GUID maps to System has no constructor entry, so a
                // warning is logged and GeneralDevice is used.
                if (!DeviceCreationDefinitions.ContainsKey(deviceSetupClassType))
                {
                    Logger.Warning(
                        $"The specified device is not supported by the installer. Device name = \"{deviceInfo.Description ?? "NULL"}\", Guid = \"{deviceInfo.ClassGuid.ToString() ?? "NULL"}\".");
                    return DefaultCreationFunc;
                }

                return DeviceCreationDefinitions[deviceSetupClassType];
            }
            catch (Exception ex)
            {
                // Logs the error and falls through to null, which CreateDeviceAsync reports as a
                // missing creation function.
                Logger.Exception(ex);
            }

            return null;
        }
    }
}
