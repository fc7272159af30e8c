using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    /// <summary>
    /// The DDInstall.HW section; HKR in its AddReg entries is the device's hardware key.
    /// </summary>
    public class DDInstallHwSection : DDInstallSectionBase
    {
        private ICollection<AddRegDirective> _addRegDirectives =
            new List<AddRegDirective>();

        public DDInstallHwSection(InfFileInfoSet infFileInfo,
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
