using System.Threading.Tasks;

using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory
{
    /// <summary>
    /// Builds identifiers from hardware id text. Text that cannot be read as the asked type gives
    /// null.
    /// </summary>
    public class IdentifierFactory : IIdentifierFactory
    {
        /// <summary>
        /// Reads the text as the first type that fits: PCI, then PnP, then unknown.
        /// </summary>
        public IIdentifier CreateIdentifier(string identifier)
        {
            return CreateIdentifier(identifier, IdentifierType.PCI) ??
                   CreateIdentifier(identifier, IdentifierType.PNP) ??
                   CreateIdentifier(identifier, IdentifierType.Unknown);
        }

        public Task<IIdentifier> CreateIdentifierAsync(string identifier)
        {
            return Task.Run(() => CreateIdentifier(identifier));
        }

        public static IIdentifier CreateIdentifier(string identifier, IdentifierType identifierType)
        {
            switch (identifierType)
            {
                case IdentifierType.PCI:
                    return PciDeviceIdentifier.Parse(identifier);
                case IdentifierType.PNP:
                    return PnpDeviceIdentifier.Parse(identifier);
                default:
                    return UnknownDeviceIdentifier.Parse(identifier);
            }
        }
    }
}
