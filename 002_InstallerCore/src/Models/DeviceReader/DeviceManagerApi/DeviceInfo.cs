using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Installer.Core.WindowsApi.SetupApi;
using static Installer.Core.WindowsApi.SetupApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    /// <summary>
    ///     Contains information about the device.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DeviceInfo
    {
        /// <summary>
        ///     Supported property handlers for the device info.
        /// </summary>
        private static readonly IDictionary<DevPropType, Func<GenericDevicePropertyKey, IntPtr, uint, IDeviceProperty>>
            PropertyHandlers =
                new Dictionary<DevPropType, Func<GenericDevicePropertyKey, IntPtr, uint, IDeviceProperty>>
                {
                    {DevPropType.Null, (key, p, bufferLength) => new DeviceProperty(key, null)},
                    {DevPropType.None, (key, p, bufferLength) => new DeviceProperty(key, null)},
                    {
                        DevPropType.TypeBoolean,
                        (key, p, bufferLength) => new DeviceProperty(key, DevicePropertyParsers.ParseBoolean(p, bufferLength))
                    },
                    {
                        DevPropType.TypeUint32,
                        (key, p, bufferLength) => new DeviceProperty(key, DevicePropertyParsers.ParseUInt32(p, bufferLength))
                    },
                    {
                        DevPropType.TypeString,
                        (key, p, bufferLength) => new DeviceProperty(key, DevicePropertyParsers.ParseString(p, bufferLength))
                    },
                    {
                        DevPropType.StringList,
                        (key, p, bufferLength) => new DeviceProperty(key, DevicePropertyParsers.ParseStringList(p, bufferLength))
                    },
                    {
                        DevPropType.TypeGuid,
                        (key, p, bufferLength) => new DeviceProperty(key, DevicePropertyParsers.ParseGuid(p, bufferLength))
                    }
                };

        /// <summary>
        /// Property values by key. Only non-null values are stored, so a property that reads as
        /// null is queried from the system again on every call.
        /// </summary>
        private readonly IDictionary<GenericDevicePropertyKey, object> _propertyCache =
            new Dictionary<GenericDevicePropertyKey, object>();

        /// <summary>
        /// Guards every read and fill of the property cache in TryGetProperty.
        /// </summary>
        private readonly object _syncObject = new object();
        private Guid _classGuid;
        private string _className;
        private string _description;
        /// <summary>
        /// These lazy fields treat null or Guid.Empty as "not loaded yet", so an empty value is
        /// read again on every access.
        /// </summary>
        private int? _deviceInstanceId;
        private string _deviceInstancePath;
        private string _frendlyName;

        /// <summary>
        ///     Initializes an instance of the <see cref="DeviceInfo" /> class.
        /// </summary>
        /// <param name="deviceInfoSet">The handle for the set of devices.</param>
        /// <param name="deviceInfoData">The data for the device.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="deviceInfoSet" /> is incorrect.</exception>
        public DeviceInfo(IntPtr deviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            // The handle is stored without ownership; the owning DeviceInfoSet must stay
            // undisposed while this object reads properties.
            if (deviceInfoSet == IntPtr.Zero)
                throw new ArgumentException("The specified handle of the device info set is invalid.");
            DeviceInfoSetIntPtr = deviceInfoSet;
            DeviceInfoData = deviceInfoData;
        }


        /// <summary>
        ///     Gets the handle for the device info set this device belongs to.
        /// </summary>
        public IntPtr DeviceInfoSetIntPtr { get; }

        /// <summary>
        ///     Gets the device info data of this device.
        /// </summary>
        public SP_DEVINFO_DATA DeviceInfoData { get; }

        /// <summary>
        ///     Gets the <see cref="System.Guid" /> of the device class this device belongs to.
        ///     If empty (<see cref="Guid.Empty" />), the <see cref="System.Guid" /> is equals to ZERO.
        /// </summary>
        public Guid ClassGuid
        {
            get
            {
                // Guid.Empty doubles as "not loaded", so a device with an empty class GUID
                // re-reads DeviceInfoData each time; that is cheap because it is an in-memory
                // struct.
                if (_classGuid == Guid.Empty)
                    _classGuid = DeviceInfoData.ClassGuid;
                return _classGuid;
            }
        }

        /// <summary>
        ///     Gets the name of the class this device belongs to.
        /// </summary>
        public string ClassName
        {
            get
            {
                // An empty class GUID yields a null name without calling the system.
                if (_className == null && ClassGuid != Guid.Empty) _className = DeviceInfoSet.GetClassName(ClassGuid);
                return _className;
            }
        }

        /// <summary>
        ///     Gets the device's description.
        /// </summary>
        public string Description
        {
            get
            {
                return _description ?? (_description = TryGetProperty<string>(DevicePropertiesRepository.DeviceDesc));
            }
        }

        /// <summary>
        ///     Gets the device's device instance ID (handle).
        /// </summary>
        public int? DeviceInstanceId
        {
            get
            {
                if (!_deviceInstanceId.HasValue)
                    _deviceInstanceId = DeviceInfoData.DevInst;
                return _deviceInstanceId;
            }
        }

        /// <summary>
        ///     Gets the device's device instance path.
        /// </summary>
        public string DeviceInstancePath
        {
            get
            {
                return _deviceInstancePath ??
                       (_deviceInstancePath = TryGetProperty<string>(DevicePropertiesRepository.DeviceInstanceId));
            }
        }

        /// <summary>
        ///     Gets the device's friendly name.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                return _frendlyName ??
                       (_frendlyName = TryGetProperty<string>(DevicePropertiesRepository.DeviceFriendlyName));
            }
        }

        /// <summary>
        ///     Gets a device problem code.
        /// </summary>
        public int? DeviceProblemCode
        {
            get
            {
                // A missing problem code turns into default(uint), so this gives 0 rather than
                // null and cannot tell "no problem" from "not available".
                return Convert.ToInt32(TryGetProperty<uint>(DevicePropertiesRepository.DeviceProblemCode));
            }
        }

        /// <summary>
        ///     Attempts top get the specified device property.
        /// </summary>
        /// <param name="property">The property to get.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="property" /> is NULL.</exception>
        /// <returns>An instance of <see cref="IDeviceProperty" /> or NULL.</returns>
        public IDeviceProperty GetProperty(GenericDevicePropertyKey property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            // Copied into a local because the native call takes the struct by ref, and a property
            // getter cannot be passed by ref.
            var localDeviceInfoData = DeviceInfoData;
            var key = property.PropertyKey;
            var propertyType = DevPropType.None;
            // First call with a zero-length buffer only reports the required size; its failure
            // result is ignored on purpose.
            uint bufferSize = 0;
            // Get buffer size
            GetDeviceProperty(DeviceInfoSetIntPtr, ref localDeviceInfoData, ref key, ref propertyType, IntPtr.Zero, 0,
                ref bufferSize, 0);
            // Kept separately because the second call overwrites bufferSize through its ref.
            var realBufferSize = bufferSize;
            // If the size query failed, this stays 0 and the read below fails, leaving
            // propertyType at None, so a DeviceProperty with a null value comes back.
            var propertyBufferPointer = Marshal.AllocHGlobal((int) realBufferSize);
            try
            {
                GetDeviceProperty(DeviceInfoSetIntPtr, ref localDeviceInfoData, ref key, ref propertyType,
                    propertyBufferPointer, realBufferSize, ref bufferSize, 0);
                // Property types with no handler give null.
                if (PropertyHandlers.ContainsKey(propertyType))
                    return PropertyHandlers[propertyType](property, propertyBufferPointer, realBufferSize);
            }
            finally
            {
                // Handlers must copy data out of the buffer before returning, because it is freed
                // here.
                Marshal.FreeHGlobal(propertyBufferPointer);
            }

            return null;
        }

        /// <summary>
        ///     Attempts to get the specified property of this device.
        /// </summary>
        /// <returns>Returns the value or <see langword="default" /> of <typeparamref name="T" />.</returns>
        /// <typeparam name="T">The type to cast.</typeparam>
        /// <param name="property">The property of the device.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="property" /> is NULL.</exception>
        public T TryGetProperty<T>(GenericDevicePropertyKey property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            // The lock covers the check, the fill and the read, so two threads never both query
            // and no read overlaps a write.
            object cached;
            lock (_syncObject)
            {
                if (!_propertyCache.ContainsKey(property))
                {
                    var value = GetProperty(property);
                    if (value is {Value: { }}) _propertyCache[property] = value.Value;
                }

                if (!_propertyCache.TryGetValue(property, out cached)) return default;
            }

            // The cast throws InvalidCastException if T does not match the stored type, for
            // example asking for int when a uint was stored.
            return (T) cached;
        }
    }
}
