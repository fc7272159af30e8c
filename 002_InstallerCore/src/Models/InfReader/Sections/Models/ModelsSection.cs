using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.Models
{
    /// <summary>
    /// A models section named by a Manufacturer entry, e.g. <c>[Intel.NTamd64.10.0...16299]</c>:
    /// one entry per device it supports.
    /// </summary>
    public class ModelsSection
    {
        /// <param name="sectionBase">The section's lines.</param>
        /// <param name="infFileInfo">The INF file the section is in.</param>
        /// <param name="targetOsVersion">The decoration the Manufacturer entry gave; null for an
        /// undecorated section.</param>
        public ModelsSection(SectionBase sectionBase, InfFileInfoSet infFileInfo, TargetOSVersion? targetOsVersion)
        {
            ModelsEntries = sectionBase?.Directives?.Select(dir => new ModelsEntry(dir, infFileInfo)).ToList() ?? new List<ModelsEntry>();
            TargetOsVersion = targetOsVersion;
        }

        public ICollection<ModelsEntry> ModelsEntries { get; }

        public TargetOSVersion? TargetOsVersion { get; }
    }
}
