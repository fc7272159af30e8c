using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Files.CopyFiles;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Wraps a CopyFiles directive: either <c>@filename</c>, one file copied to the
    /// DefaultDestDir, or the names of file-list sections in the same INF file.
    /// </summary>
    public class CopyFilesDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<CopyFilesSection>? _copyFilesSections;

        public CopyFilesDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            this._directiveBase = directiveBase;
            this._infFileInfo = infFileInfo;
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.CopyFilesDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;

        /// <summary>
        /// The file name of the <c>@filename</c> form, without the @; null for the section form.
        /// </summary>
        public string? FileName => this._directiveBase?.Values?.FirstOrDefault(IsSingleFileValue)?.Trim().Substring(1);

        /// <summary>
        /// One section per section name, in value order. File-list lines have no key, so they are
        /// read with every field as a value.
        /// </summary>
        public ICollection<CopyFilesSection> CopyFilesSections =>
            this._copyFilesSections ??= this._directiveBase?.Values?
                .Where(name => !string.IsNullOrWhiteSpace(name) && !IsSingleFileValue(name))
                .Select(name => new CopyFilesSection(InfFileHelpers.GetInfSectionData(this._infFileInfo, name.Trim(), false)))
                .ToList() ?? new List<CopyFilesSection>();

        private static bool IsSingleFileValue(string value) => value?.TrimStart().StartsWith('@') == true;
    }
}
