namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Types of the Devices Hardware Identifiers.
    /// </summary>
    public enum IdentifierType
    {
        /// <summary>
        /// Type PNP - where first 3 chars represent device identification.
        /// </summary>
        PNP,

        /// <summary>
        /// Type PCI.
        /// </summary>
        PCI,
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown,
    }
}
