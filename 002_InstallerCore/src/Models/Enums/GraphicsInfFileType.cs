/*
 * Classifies a graphics INF file as Dch, Dc or Unknown.
 */
namespace Installer.Core.Models.Enums
{
    public enum GraphicsInfFileType
    {
        Dch,
        Dc,
        Unknown,
    }
}
