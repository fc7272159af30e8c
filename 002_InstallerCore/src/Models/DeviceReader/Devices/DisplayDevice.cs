/*
 * Extends the base device with display-adapter data: a graphics type read from the driver
 * registry, plus matching, compatible and hardware identifiers parsed as PCI identifiers. Each
 * identifier property reads raw strings through TryGetProperty and converts them with the static
 * helper. The result is kept in this class's own fields, so later reads reuse the first non-empty
 * result. The graphics type is never stored, so each access reads the registry again.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Installer.Core.Managers.RegistryEditorOperation;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents display device. Implements all common methods and properties,
    /// regardless the device type.
    /// </summary>
    public class DisplayDevice : BaseDevice, IDevice
    {
        private IIdentifier _matchingDeviceId;

        private IList<IIdentifier> _compatibleIds = new List<IIdentifier>();
        private IList<IIdentifier> _hardwareIds = new List<IIdentifier>();

        /// <summary>
        /// Names the HKR value InstallDrvType, typed REG_DWORD, and is the entry GraphicsDeviceType
        /// passes to the registry manager when reading. Being static, one instance is shared by
        /// every display device.
        /// </summary>
        private static readonly AddRegistryEntry InstallDrvTypeRegEntry = new AddRegistryEntry(new DirectiveBase(string.Empty, string.Empty, new List<string> { "HKR", string.Empty, "InstallDrvType", "%REG_DWORD%", "0" }));

        #region Public Constructors

        /// <inheritdoc/>
        public DisplayDevice(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>Gets the graphics device type.</summary>
        /// <value>The type of the graphic device.</value>
        public virtual GraphicsDeviceType GraphicsDeviceType
        {
            get
            {
                // A new manager is built around this device on every get, so repeated reads each
                // go to the registry.
                var registryEditor = new RegistryEditorOperationManager(this);

                var value = registryEditor.ReadRegistryKey<string>(InstallDrvTypeRegEntry, DDInstallSectionType.Main);

                // A missing value (null) counts as integrated, the same as "1". Only "0" means
                // discrete, and any other string, such as "2", gives Unknown.
                switch (value)
                {
                    case null:
                    case "1":
                        return GraphicsDeviceType.Integrated;

                    case "0":
                        return GraphicsDeviceType.Discrete;

                    default:
                        return GraphicsDeviceType.Unknown;
                }
            }
        }

        /// <summary>Gets the matching identifier of the device.</summary>
        /// <value>The device id that most closely matches the hardware of the device.</value>
        public virtual IIdentifier MatchingDeviceId
        {
            get
            {
                // Only a non-null identifier is kept. If the property is missing or
                // CreateIdentifier returns null, the next get queries the device again.
                if (this._matchingDeviceId == null)
                {
                    var matchingDevidId = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceMatchingDeviceId);
                    this._matchingDeviceId = IdentifierFactory.CreateIdentifier(matchingDevidId, IdentifierType.PCI);
                }
                return this._matchingDeviceId;
            }
        }

        /// <summary>Gets the compatible identifiers.</summary>
        /// <value>The compatible identifiers.</value>
        public virtual IList<IIdentifier> CompatibleIds
        {
            get
            {
                // An empty list doubles as "not loaded yet", so a device reporting no compatible
                // IDs is queried again on each access.
                if (this._compatibleIds.Count == 0)
                {
                    var compatibleIdsStr = this.TryGetProperty<IEnumerable<string>>(DevicePropertiesRepository.DeviceCompatibleIds) ?? new List<string>();
                    this._compatibleIds = ConvertIdentifierStringToPciIdentifier(compatibleIdsStr);
                }
                return this._compatibleIds;
            }
        }

        /// <summary>Gets the hardware ids.</summary>
        /// <value>The hardware ids.</value>
        public override IList<IIdentifier> HardwareIds
        {
            get
            {
                // This field is separate from BaseDevice's private list. Assigning HardwareIds
                // goes through the inherited base setter, which stores into the base field that
                // this getter never reads.
                if (this._hardwareIds.Count == 0)
                {
                    var hardwareIdsStr = this.TryGetProperty<IEnumerable<string>>(DevicePropertiesRepository.DeviceHardwareIds) ?? new List<string>();
                    this._hardwareIds = ConvertIdentifierStringToPciIdentifier(hardwareIdsStr);
                }
                return this._hardwareIds;
            }
        }
        #endregion Public Properties

        private static IList<IIdentifier> ConvertIdentifierStringToPciIdentifier(IEnumerable<string> identifiers)
        {
            ConcurrentBag<IIdentifier> specificIds = new ConcurrentBag<IIdentifier>();

            // Strings are parsed in parallel into a bag, so the list may not follow the source
            // order. Strings the factory turns into null are dropped: three strings with one
            // unparsed give two items in any order.
            Parallel.ForEach(identifiers, id =>
            {
                var identifier = IdentifierFactory.CreateIdentifier(id, IdentifierType.PCI);
                if (identifier != null)
                {
                    specificIds.Add(identifier);
                }
            });

            return specificIds.ToList();
        }
    }
}
