namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes
{
    /// <summary>
    /// Identifier interface - device identifier with enumerator which is customizable while the rest of the identification string would tell enough.
    /// </summary>
    public interface IIdentifier
    {
        /// <summary>
        /// Enumerator of the identifier.
        /// </summary>
        string Enumerator
        {
            // The part before the first backslash of a device ID, e.g. PCI; the rest of the string
            // identifies the device.
            get;
        }

        /// <summary>
        /// Converts identifier into string.
        /// </summary>
        /// <returns>String represented id.</returns>
        string ToString();
    }
}
