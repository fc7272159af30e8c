/*
 * Fallback INF file type with only the shared base behaviour.
 */
namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class GeneralInfFile : InfFileBase
    {
        public GeneralInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }
    }
}
