/*
 * Exposes the destination file name from one line of a file-list section.
 */
using System.Linq;
using Installer.Core.Models.InfReader.Directives;

namespace Installer.Core.Models.InfReader.Sections.DirectivesSections.Files.CopyFiles
{
    /// <summary>
    /// One line of a file-list section:
    /// destination-file-name[,source-file-name][,temporary-file-name][,flag].
    /// </summary>
    public class CopyFilesListEntry
    {
        private readonly DirectiveBase _directive;

        public CopyFilesListEntry(DirectiveBase directive)
        {
            _directive = directive;
        }

        /// <summary>
        /// Only the first field is read, with spaces and then quotes removed: ` "a.sys" ` gives
        /// a.sys, and a line without values gives null.
        /// </summary>
        public string? DestinationFileName => _directive?.Values?.ElementAtOrDefault(0)?.Trim().Trim('"');
    }
}
