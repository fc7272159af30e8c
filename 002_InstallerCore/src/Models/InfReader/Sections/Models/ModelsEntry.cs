/*
 * Reads one directive of a models section as a device entry. The key is the device description,
 * the first value names the install section, the second is the hardware ID and any further values
 * are compatible IDs. Each property is computed on first read and then cached, and the install
 * sections are built from the INF file info set through the DD install factory.
 */
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.DDInstall;
using Installer.Core.Models.InfReader.Sections.DDInstall.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;

namespace Installer.Core.Models.InfReader.Sections.Models {
    public class ModelsEntry {
        private readonly DirectiveBase _directive;
        private readonly InfFileInfoSet _infFileInfo;

        private string? _deviceDescription;
        private string? _installSectionName;
        private IIdentifier? _hardwareId;
        private readonly IdentifierFactory _identifierFactory = new IdentifierFactory();
        private ICollection<IDdInstallSection> _ddInstallSections = new List<IDdInstallSection>();
        private ICollection<string> _compatibleIds = new List<string>();

        public ModelsEntry(DirectiveBase directive, InfFileInfoSet infFileInfo) {
            _directive = directive;
            _infFileInfo = infFileInfo;
        }

        public string DeviceDescription => _deviceDescription ??= _directive.Key;

        public string? InstallSectionName => _installSectionName ??= _directive.Values?.ElementAtOrDefault(0);

        public ICollection<IDdInstallSection> DdInstallSections {
            get {
                // The sections are rebuilt while the cached list is empty, so a name that yields
                // no sections is looked up again on every read. Without a name, the empty list is
                // returned.
                if (_ddInstallSections.Count is 0 && !string.IsNullOrEmpty(InstallSectionName)) {
                    var factory = new DDInstallFactory(_infFileInfo);
                    _ddInstallSections = factory.CreateAllDDInstallSections(InstallSectionName) ??
                                         new List<IDdInstallSection>();
                }

                return _ddInstallSections ?? new List<IDdInstallSection>();
            }
        }

        /// <summary>
        /// A missing second value is passed to the factory as an empty string.
        /// </summary>
        public IIdentifier HardwareId => _hardwareId ??= _identifierFactory.CreateIdentifier(_directive.Values?.ElementAtOrDefault(1) ?? string.Empty);

        public ICollection<string> CompatibleIds {
            get {
                // Skip(2) drops the install section name and the hardware ID, so the values [sec,
                // HW, C1, C2] give [C1, C2]. An empty result is recomputed on later reads.
                if (_compatibleIds.Count is 0) {
                    _compatibleIds = _directive?.Values?.Skip(2).ToList() ?? new List<string>();
                }

                return _compatibleIds;
            }
        }

        public override string ToString() {
            string key = _directive.Key ?? string.Empty;
            string values = _directive.ValuesInString ?? string.Empty;

            // Without a key only the values are printed; otherwise the output is "key = values".
            return string.IsNullOrEmpty(key) ? values : $"{key} = {values}";
        }
    }
}
