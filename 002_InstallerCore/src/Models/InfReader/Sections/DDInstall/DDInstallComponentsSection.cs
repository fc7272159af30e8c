using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    /// <summary>
    /// The DDInstall.Components section, which adds software components through AddComponent
    /// directives.
    /// </summary>
    public class DDInstallComponentsSection : DDInstallSectionBase
    {
        public DDInstallComponentsSection(InfFileInfoSet infFileInfo,
            string sectionName) :
            base(infFileInfo, sectionName)
        {
        }
    }
}
