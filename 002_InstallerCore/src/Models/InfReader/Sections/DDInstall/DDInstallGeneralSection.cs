using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    /// <summary>
    /// A DDInstall section of a type without its own class (e.g. .Events, .Interfaces, .WMI).
    /// </summary>
    public class DDInstallGeneralSection : DDInstallSectionBase
    {
        public DDInstallGeneralSection(InfFileInfoSet infFileInfo,
            string sectionName) :
            base(infFileInfo, sectionName)
        {
        }
    }
}
