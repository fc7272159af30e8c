/*
 * USB device INF file type with only the shared base behaviour.
 */
namespace Installer.Core.Models.InfReader.InfFiles.InfFileTypes
{
    public class UsbDeviceInfFile : InfFileBase
    {
        public UsbDeviceInfFile(InfFileInfoSet infInfoSet) : base(infInfoSet)
        {
        }
    }
}
