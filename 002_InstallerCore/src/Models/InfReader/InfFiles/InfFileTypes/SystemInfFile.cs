/*
 * System class INF file type with only the shared base behaviour.
 */
namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class SystemInfFile : InfFileBase
    {
        public SystemInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }
    }
}
