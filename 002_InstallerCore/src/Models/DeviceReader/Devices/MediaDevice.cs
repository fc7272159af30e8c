/*
 * Represents a media device whose matching, compatible and hardware identifiers are parsed with
 * IdentifierType.Unknown rather than as PCI identifiers. Each identifier property reads raw
 * strings through TryGetProperty and converts them with the private static helper. The result is
 * stored in this class's own fields, which sit beside the base class's hardware ID list.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

using Installer.Core.Models.Enums;

namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents media device. Implements all common methods and properties,
    /// regardless the device type.
    /// </summary>
    public class MediaDevice : BaseDevice, IDevice
    {
        private IIdentifier _matchingDeviceId;

        private IList<IIdentifier> _compatibleIds = new List<IIdentifier>();
        private IList<IIdentifier> _hardwareIds = new List<IIdentifier>();

        #region Public Constructors

        /// <inheritdoc/>
        public MediaDevice(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>Gets the matching identifier of the device.</summary>
        /// <value>The device id that most closely matches the hardware of the device.</value>
        public virtual IIdentifier MatchingDeviceId
        {
            get
            {
                // Caching holds only for a non-null result. A missing property or failed parse
                // repeats the lookup on the next get.
                if (this._matchingDeviceId == null)
                {
                    var matchingDevidId = this.TryGetProperty<string>(DevicePropertiesRepository.DeviceMatchingDeviceId);
                    this._matchingDeviceId = IdentifierFactory.CreateIdentifier(matchingDevidId, IdentifierType.Unknown);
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
                // A count of zero marks the list as not loaded, so a device reporting no
                // compatible IDs is queried again each time.
                if (this._compatibleIds.Count == 0)
                {
                    var compatibleIdsStr = this.TryGetProperty<IEnumerable<string>>(DevicePropertiesRepository.DeviceCompatibleIds) ?? new List<string>();
                    this._compatibleIds = ConvertIdentifierStringToUnknownIdentifier(compatibleIdsStr);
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
                // The override reads and fills this class's own field. The base class setter,
                // still in effect for this property, writes a different field.
                if (this._hardwareIds.Count == 0)
                {
                    var hardwareIdsStr = this.TryGetProperty<IEnumerable<string>>(DevicePropertiesRepository.DeviceHardwareIds) ?? new List<string>();

                    this._hardwareIds = ConvertIdentifierStringToUnknownIdentifier(hardwareIdsStr);
                }
                return this._hardwareIds;
            }
        }
        #endregion Public Properties

        private static IList<IIdentifier> ConvertIdentifierStringToUnknownIdentifier(IEnumerable<string> identifiers)
        {
            ConcurrentBag<IIdentifier> specificIds = new ConcurrentBag<IIdentifier>();

            // Parsing runs in parallel into a bag, so output order can differ from input order. An
            // identifier the factory returns as null is skipped by the early return, so the list
            // can be shorter than the input.
            Parallel.ForEach(identifiers, id =>
            {
                var identifier = IdentifierFactory.CreateIdentifier(id, IdentifierType.Unknown);
                if (identifier == null)
                {
                    return;
                }
                
                specificIds.Add(identifier);
            });

            return specificIds.ToList();
        }
    }
}
