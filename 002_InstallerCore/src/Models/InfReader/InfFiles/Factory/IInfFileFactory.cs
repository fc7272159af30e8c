/*
 * Asynchronously builds an IInfFile from the path of an INF file.
 */
using System.Threading.Tasks;

namespace Installer.Core.Models.InfReader.InfFiles.Factory
{
    public interface IInfFileFactory
    {
        Task<IInfFile> CreateInfFileAsync(string infFilePath);
    }
}
