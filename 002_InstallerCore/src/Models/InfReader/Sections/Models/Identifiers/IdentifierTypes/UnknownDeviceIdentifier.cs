namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes
{
    /// <summary>
    /// Any other identifier, e.g. <c>HDAUDIO\FUNC_01&amp;VEN_8086&amp;DEV_280B</c>: only the
    /// enumerator, the part before the first backslash, is read from it.
    /// </summary>
    public class UnknownDeviceIdentifier : IIdentifier
    {
        private readonly string _identifier;

        private UnknownDeviceIdentifier(string identifier)
        {
            _identifier = identifier;
        }

        /// <summary>
        /// Empty when the identifier has no backslash.
        /// </summary>
        public string Enumerator => _identifier.Contains('\\') ? _identifier.Substring(0, _identifier.IndexOf('\\')) : string.Empty;

        /// <summary>
        /// Null for empty text.
        /// </summary>
        public static UnknownDeviceIdentifier? Parse(string identifier)
        {
            string? text = identifier?.Trim();

            return string.IsNullOrEmpty(text) ? null : new UnknownDeviceIdentifier(text);
        }

        public override string ToString() => _identifier;
    }
}
