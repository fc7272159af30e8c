/*
 * Splits the lines of the DestinationDirs section into the default entry and the per-section
 * entries, each resolved against the INF file's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DestinationDirs
{
    /// <summary>
    /// The DestinationDirs section: the folder of each file-list section, and the DefaultDestDir
    /// for files and sections without their own entry.
    /// </summary>
    public class DestinationDirsSection
    {
        public DestinationDirsSection(SectionBase sectionBase, InfFileInfoSet infFileInfo)
        {
            // Without an INF path, dirids 1 and 13 resolve to null, so those entries have no
            // Directory.
            string? infFolderPath = string.IsNullOrEmpty(infFileInfo?.InfFilePath) ? null : Path.GetDirectoryName(infFileInfo.InfFilePath);
            var entries = sectionBase?.Directives?.Select(dir => new DestinationDirsEntry(dir, infFolderPath)).ToList() ?? new List<DestinationDirsEntry>();

            DefaultDestDir = entries.FirstOrDefault(ent => ent.FileListName.Equals(Constants.DefaultDestDirName, StringComparison.OrdinalIgnoreCase));
            // Entries are compared by reference, so only the first default line is removed: a
            // second DefaultDestDir line stays in the list, and with no default line every entry
            // is kept.
            DestinationDirsEntries = entries.Where(ent => ent != DefaultDestDir).ToList();
        }

        public DestinationDirsEntry? DefaultDestDir { get; }

        public ICollection<DestinationDirsEntry> DestinationDirsEntries { get; }
    }
}
