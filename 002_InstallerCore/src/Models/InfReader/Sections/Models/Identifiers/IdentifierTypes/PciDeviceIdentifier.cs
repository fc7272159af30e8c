using System;
using System.Collections.Generic;

using Installer.Core.Models.Enums;

namespace Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes
{
    /// <summary>
    /// PCI identifier: <c>PCI\VEN_v(4)&amp;DEV_d(4)[&amp;SUBSYS_s(4)n(4)][&amp;REV_r(2)]</c>, or a
    /// compatible form such as <c>PCI\VEN_v(4)&amp;CC_c(2)s(2)</c>. An identifier with a SUBSYS
    /// part (subsystem device id s, subsystem vendor id n) is a 4ID one, without it a 2ID one.
    /// </summary>
    public class PciDeviceIdentifier : IIdentifier
    {
        private const string SubSystemPartName = "SUBSYS";

        private readonly string _identifier;
        private readonly IDictionary<string, string> _parts;

        private PciDeviceIdentifier(string identifier, IDictionary<string, string> parts)
        {
            _identifier = identifier;
            _parts = parts;
        }

        public string Enumerator => IdentifierType.PCI.ToString();

        /// <summary>
        /// The SUBSYS value, subsystem device id followed by subsystem vendor id (e.g. 22128086);
        /// null when the identifier has no SUBSYS part.
        /// </summary>
        public string? DeviceVendorSubSystemId => _parts.TryGetValue(SubSystemPartName, out string? subSys) && subSys.Length > 0 ? subSys : null;

        /// <summary>
        /// The subsystem vendor id, the last four digits of SUBSYS (e.g. 8086); null when the
        /// identifier has no full SUBSYS part.
        /// </summary>
        public string? SigDeviceVendorSubSystemId => DeviceVendorSubSystemId?.Length == 8 ? DeviceVendorSubSystemId.Substring(4) : null;

        /// <summary>
        /// Reads "PCI\" followed by "NAME_value" parts joined with "&amp;"; null for any other text.
        /// </summary>
        public static PciDeviceIdentifier? Parse(string identifier)
        {
            string? text = identifier?.Trim();
            string prefix = IdentifierType.PCI + "\\";

            if (text is null || text.Length <= prefix.Length || !text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (string part in text.Substring(prefix.Length).Split('&'))
            {
                int separator = part.IndexOf('_', StringComparison.Ordinal);

                if (separator <= 0)
                {
                    return null;
                }

                parts[part.Substring(0, separator)] = part.Substring(separator + 1);
            }

            return new PciDeviceIdentifier(text, parts);
        }

        public override string ToString() => _identifier;
    }
}
