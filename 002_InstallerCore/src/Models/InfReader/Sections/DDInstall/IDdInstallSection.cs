using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;


namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    public interface IDdInstallSection
    {
        /// <summary>
        /// DDInstall Section name in the INF file. E.g. igdlh64.NTamd64.
        /// </summary>
        string SectionName
        {
            // Under INF syntax, decorated sections such as name.HW or name.Services extend the
            // main DDInstall section with the same base name.
            get;
        }

        /// <summary>
        /// DDInstall Section type - is either Main - e.g. igdlh64.NTamd64 or hwidX.NTamd64 where X is 3 and another number. Or Install Groups - like PC_NT.
        /// It can be either "hwidX.NTamd64" (Main section) OR group for components installation in target device - udefined by the following naming standard 'PC_NT'.
        /// </summary>
        DDInstallSectionType DDInstallSectionType
        {
            // Unknown marks a name that matches no known section type.
            get;
        }

        /// <summary>
        /// Inf file info set, which allows to move freely thru windows directories to reach any registry in OS.
        /// </summary>
        InfFileInfoSet InfFileInfo
        {
            get;
        }

        /// <summary>
        /// Main DDInstall Section in the INF file - igdlh64.NTamd64.... - it is the section without the Additional extension/type -  like '.HW'.
        /// </summary>
        SectionBase SectionBase
        {
            get;
        }
    }
}
