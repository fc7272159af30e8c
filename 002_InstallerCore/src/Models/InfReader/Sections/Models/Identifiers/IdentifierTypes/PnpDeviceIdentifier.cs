using System.Text.RegularExpressions;

namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes
{
    /// <summary>
    /// PnP identifier: three letters naming the vendor and four hexadecimal digits naming the
    /// device, after an enumerator (<c>ACPI\PNP0A08</c>) or an asterisk for any enumerator
    /// (<c>*PNP0A03</c>).
    /// </summary>
    public class PnpDeviceIdentifier : IIdentifier
    {
        private static readonly Regex PnpIdentifierRegex = new Regex(@"^(?:(?<enumerator>[^\\]+)\\|(?<enumerator>\*))[A-Za-z]{3}[0-9A-Fa-f]{4}$", RegexOptions.Compiled);

        private readonly string _identifier;

        private PnpDeviceIdentifier(string identifier, string enumerator)
        {
            _identifier = identifier;
            Enumerator = enumerator;
        }

        public string Enumerator { get; }

        /// <summary>
        /// Null for text that is not a PnP identifier.
        /// </summary>
        public static PnpDeviceIdentifier? Parse(string identifier)
        {
            string? text = identifier?.Trim();
            var match = text is null ? null : PnpIdentifierRegex.Match(text);

            return match?.Success == true ? new PnpDeviceIdentifier(text!, match.Groups["enumerator"].Value) : null;
        }

        public override string ToString() => _identifier;
    }
}
