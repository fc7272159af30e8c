using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Base for other hardware device. Implements all common methods and properties,
    /// regardless the device type.
    /// </summary>
    public class BaseDevice
    {
        // NOTE: All the public and protected members of the class must be declared
        // as virtual. It allows other classes to inherit from it and override
        // our members if needed.

        #region Private Members

        private readonly DeviceInfo _deviceInfo;
        /// <summary>
        /// Nullable caches so a computed false or a read value is stored and not recomputed on
        /// every access.
        /// </summary>
        private Guid? _classGuid;
        private bool? _isIntelDevice;

        /// <summary>
        /// The string caches below use null as "not yet read", so a property that reads as null is
        /// queried again on each access.
        /// </summary>
        private string _deviceInstancePath;

        private string _deviceDriverInfPath;
        private string _driverKey;

        private string _displayName;
        private string _manufacturer;

        private string _version;

        private string _driverStoreLocationPath;

        private IList<IIdentifier> _hardwareIds = new List<IIdentifier>();

        #endregion Private Members

        /// <summary>
        /// Initializes a new instance of <see cref="BaseDevice"/>.
        /// </summary>
        /// <param name="deviceInfo">Structure containing device info.</param>
        protected BaseDevice(DeviceInfo deviceInfo)
        {
            this._deviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
        }

        #region Public Properties

        /// <summary>Gets the class unique identifier.</summary>
        /// <value>The class unique identifier.</value>
        public virtual Guid ClassGuid
        {
            get
            {
                // Read once from the device info and cached for the lifetime of the object.
                if (this._classGuid != null)
                {
                    return this._classGuid.Value;
                }

                var guid = this._deviceInfo.ClassGuid;

                this._classGuid = guid;

                return guid;
            }
        }

        /// <summary>Gets a value indicating whether device belongs to the device category and is manufactured by Intel.</summary>
        /// <value><c>true</c> if device is an Intel device; otherwise, <c>false</c>.</value>
        public virtual bool IsIntelDevice
        {
            get
            {
                if (this._isIntelDevice != null)
                {
                    return this._isIntelDevice.Value;
                }

                // Case-insensitive substring match against each known name; a null Manufacturer
                // counts as not Intel.
                var result = Constants.IntelManufacturerPossibleNames.Any(n => this.Manufacturer?.Contains(n, StringComparison.OrdinalIgnoreCase) ?? false);

                this._isIntelDevice = result;

                return result;
            }
        }

        /// <summary>Gets the device instance path.</summary>
        /// <value>The device instance path.</value>
        public virtual string DeviceInstancePath => this._deviceInstancePath ?? (this._deviceInstancePath = this._deviceInfo.DeviceInstancePath);

        /// <summary>Gets the device driver inf path.</summary>
        /// <value>The device driver inf path.</value>
        public virtual string DeviceDriverInfPath => this._deviceDriverInfPath ?? (this._deviceDriverInfPath = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriverInfPath));

        /// <summary>Gets the key of the driver.</summary>
        /// <value>The driver key.</value>
        public virtual string DriverKey => this._driverKey ?? (this._driverKey = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriver));

        /// <summary>Gets a human-readable manufacturer name of the device.</summary>
        /// <value>A human-readable name of the device.</value>
        public virtual string DisplayName => this._displayName ??= this._deviceInfo?.FriendlyName ?? this._deviceInfo?.Description;

        /// <summary>Gets a human-readable manufacturer name of the device.</summary>
        /// <value>A human-readable manufacturer name of the device.</value>
        public virtual string Manufacturer => this._manufacturer ?? (this._manufacturer = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceManufacturer));

        /// <summary>Gets the version of installed driver for the device.</summary>
        /// <value>The version of installed driver for the device.</value>
        public virtual string Version => this._version ?? (this._version = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriverVersion));

        /// <summary>Gets the path to the directory where driver files are located in the driver store.</summary>
        /// <value>The path to the directory where driver files are located in the driver store.</value>
        public virtual string DriverStoreLocationPath
        {
            get
            {
                if (this._driverStoreLocationPath == null)
                {
                    var infFileName = this.DeviceDriverInfPath;

                    // Only names ending in the INF extension are looked up; anything else,
                    // including null, yields null and a warning.
                    if (infFileName == null ||
                        !Path.GetExtension(infFileName).Equals(Constants.InfFileExtension,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.Warning($"Cannot get DriverStoreLocationPath. Invalid name of the INF file. Device name = {this.DisplayName ?? "NULL"}, INF file name = {infFileName ?? "NULL"}.");
                        this._driverStoreLocationPath = null;
                        return null;
                    }

                    var driverStorePath = SetupApi.GetInfDriverStoreLocation(infFileName);

                    // A path is cached only when it is non-empty and the file exists; otherwise
                    // null is returned and the lookup repeats on the next access.
                    if (string.IsNullOrEmpty(driverStorePath) ||
                        !File.Exists(driverStorePath))


                    {
                        this._driverStoreLocationPath = null;

                        return null;
                    }

                    this._driverStoreLocationPath = driverStorePath;
                }

                return this._driverStoreLocationPath;
            }
        }

        /// <summary>Gets the device problem code for the specified device.</summary>
        /// <remarks>
        /// The problem code for a device is determined by the last reported error code. If the last reported error
        /// code is zero, the problem code is zero. A nonzero problem code indicates that the device is malfunctioning
        /// and may require repair or replacement. To retrieve device problem codes from the Registry, open the
        /// appropriate 'ConfigFlags' registry value under the 'System\CurrentControlSet\Services' branch. For a list
        /// of possible device problem codes, see 'Device Manager Error Messages' in the Windows 2000 Device Manager
        /// documentation.
        /// </remarks>
        public virtual int? DeviceProblemCode => this._deviceInfo.DeviceProblemCode;

        /// <summary>Gets the hardware ids.</summary>
        /// <value>The hardware ids.</value>
        public virtual IList<IIdentifier> HardwareIds
        {
            get
            {
                // An empty list means "not yet loaded", so a device with no parseable ids is
                // re-read on every access, and a list assigned through the setter that is empty is
                // replaced.
                if (this._hardwareIds.Count == 0)
                {
                    var identifierFactory = new IdentifierFactory();

                    var hardwareIdsStr = this.TryGetProperty<IEnumerable<string>>(DevicePropertiesRepository.DeviceHardwareIds) ?? new List<string>();

                    ConcurrentBag<IIdentifier> specificIds = new ConcurrentBag<IIdentifier>();

                    // Ids are parsed in parallel, so the resulting order need not match the order
                    // reported by the device.
                    Parallel.ForEach(hardwareIdsStr, id =>
                    {
                        var identifier = identifierFactory.CreateIdentifier(id);

                        // Strings the factory cannot parse are dropped.
                        if (identifier != null)
                        {
                            specificIds.Add(identifier);
                        }
                    });

                    this._hardwareIds = specificIds.ToList();
                }

                return this._hardwareIds;
            }

            set => this._hardwareIds = value;
        }
        #endregion Public Properties

        #region Public Methods

        /// <summary>Returns a structure containing the device properties obtained from SetupDiGetDeviceInfoListDetail.</summary>
        /// <returns>A <see cref="DeviceInfo"/> structure containing device info.</returns>
        public virtual DeviceInfo GetDeviceInfoData()
        {
            return this._deviceInfo;
        }

        /// <summary>Tries to get the device property of the specified type.</summary>
        /// <typeparam name="T">The expected type of property.</typeparam>
        /// <param name="property">The Key of device property.</param>
        /// <returns>A device property if such exists, otherwise returns null.</returns>
        public virtual T TryGetProperty<T>(GenericDevicePropertyKey property)
        {
            return this._deviceInfo.TryGetProperty<T>(property);
        }

        /// <summary>Gets all properties of the device.</summary>
        /// <returns>Returns a dictionary containing all device properties where the property name is the key and the property value is the value.</returns>
        public Dictionary<string, object> GetAllProperties()
        {
            if (this._deviceInfo == null)
            {
                return new Dictionary<string, object>();
            }

            // Every public field of type GenericDevicePropertyKey becomes one entry, keyed by the
            // field name; values may be null where the device lacks the property.
            var fields = typeof(DevicePropertiesRepository).GetFields().Where(f => f.FieldType == typeof(GenericDevicePropertyKey)).ToList();

            var fieldKeys = fields?.Select(f => f.Name).ToList() ?? new List<string>();
            var fieldValues = fields?.Select(f => (GenericDevicePropertyKey)f?.GetValue(null)).Select(TryGetProperty<object>).ToList() ?? new List<object>();

            // Keys and values come from the same field list in the same order, so Zip pairs each
            // name with its own value.
            return fieldKeys
                .Zip(fieldValues, (k, v) => new { k, v })
                .ToDictionary(x => x.k, x => x.v);
        }

        #endregion Public Methods
    }
}
