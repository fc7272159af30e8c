/*
 * INF file type that adds nothing beyond the shared base behaviour.
 */
namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class ExtensionInfFile : InfFileBase
    {
        public ExtensionInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }
    }
}
