using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.Models;

namespace Installer.Core.Models.InfReader.Sections.Manufacturer
{
    /// <summary>
    /// One line of the Manufacturer section:
    /// manufacturer-identifier = models-section-name [,TargetOSVersion] [,TargetOSVersion]...
    /// </summary>
    public class ManufacturerEntry
    {
        private readonly DirectiveBase _directive;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<ModelsSection>? _modelsSections;

        public ManufacturerEntry(DirectiveBase directive, InfFileInfoSet infFileInfo)
        {
            _directive = directive;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// The first value; a line without values names its models section by its key.
        /// </summary>
        private string ModelsSectionName => _directive.Values.FirstOrDefault()?.Trim() ?? _directive.Key;

        /// <summary>
        /// The decorations after the models section name, e.g. NTamd64.10.0...16299.
        /// </summary>
        private ICollection<string> TargetOsDecorations => _directive.Values.Skip(1).Select(dec => dec.Trim()).Where(dec => dec.Length > 0).ToList();

        /// <summary>
        /// One models section per decoration, named "models-section-name.decoration". Without
        /// decorations, the undecorated section, which has no target OS.
        /// </summary>
        public ICollection<ModelsSection> ModelsSections => _modelsSections ??= GetModelsSections();

        private ICollection<ModelsSection> GetModelsSections()
        {
            if (TargetOsDecorations.Count == 0)
            {
                return new List<ModelsSection> { new ModelsSection(InfFileHelpers.GetInfSectionData(_infFileInfo, ModelsSectionName), _infFileInfo, null) };
            }

            return TargetOsDecorations
                .Select(dec => new ModelsSection(InfFileHelpers.GetInfSectionData(_infFileInfo, $"{ModelsSectionName}.{dec}"), _infFileInfo, new TargetOSVersion(dec)))
                .ToList();
        }
    }
}
