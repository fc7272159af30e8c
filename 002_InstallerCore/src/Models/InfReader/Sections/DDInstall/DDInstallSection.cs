using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    /// <summary>
    /// The main DDInstall section, named by a models entry; HKR in its AddReg entries is the
    /// device's driver (software) key.
    /// </summary>
    public class DDInstallSection : DDInstallSectionBase
    {
        private ICollection<AddRegDirective> _addRegDirectives =
            new List<AddRegDirective>();

        public DDInstallSection(InfFileInfoSet infFileInfo,
            string sectionName) :
            base(infFileInfo, sectionName)
        {
        }

        /// <summary>
        /// Same lazy pattern as DDInstallServicesSection: only a non-empty list is kept.
        /// </summary>
        public ICollection<AddRegDirective> AddRegDirectives =>
            _addRegDirectives.Count == 0
                ? (_addRegDirectives =
                    SectionBase?.Directives?
                        .Where(dir => AddRegDirective.Condition(dir))
                        .Select(dir => new AddRegDirective(dir, InfFileInfo))
                        .ToList() ??
                    new List<AddRegDirective>())
                : _addRegDirectives;
    }
}
