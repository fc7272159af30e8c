using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.Manufacturer
{
    /// <summary>
    /// The Manufacturer section: one entry per manufacturer, each naming its models sections.
    /// </summary>
    public class ManufacturerSection
    {
        public ManufacturerSection(SectionBase sectionBase, InfFileInfoSet infFileInfo)
        {
            ManufacturerEntries = sectionBase?.Directives?.Select(dir => new ManufacturerEntry(dir, infFileInfo)).ToList() ?? new List<ManufacturerEntry>();
        }

        public ICollection<ManufacturerEntry> ManufacturerEntries { get; }
    }
}
