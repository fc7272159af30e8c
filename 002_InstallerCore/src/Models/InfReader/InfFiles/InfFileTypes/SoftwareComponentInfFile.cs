/*
 * Software component INF file type with only the shared base behaviour.
 */
namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class SoftwareComponentInfFile : InfFileBase
    {
        public SoftwareComponentInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }
    }
}
