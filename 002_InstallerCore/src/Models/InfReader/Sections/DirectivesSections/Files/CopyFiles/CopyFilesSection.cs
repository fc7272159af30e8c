using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfReader.Sections.DirectivesSections.Files.CopyFiles
{
    /// <summary>
    /// A file-list section named by a CopyFiles directive; its destination folder is the
    /// DestinationDirs entry of the same name.
    /// </summary>
    public class CopyFilesSection
    {
        public CopyFilesSection(SectionBase sectionBase)
        {
            CopyFilesSectionName = sectionBase?.SectionName;
            CopyFilesListEntries = sectionBase?.Directives?.Select(dir => new CopyFilesListEntry(dir)).ToList() ?? new List<CopyFilesListEntry>();
        }

        public string? CopyFilesSectionName { get; }

        public ICollection<CopyFilesListEntry> CopyFilesListEntries { get; }
    }
}
