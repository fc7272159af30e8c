using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Installer.Core.Utilities.ComponentsResourcesManagement
{
    /// <summary>
    /// Counts resources and prepares them asynchronously, returning the prepared files or
    /// directories as FileSystemInfo entries.
    /// </summary>
    public interface IResourcesManager
    {
        Task<int> GetResourcesAmountAsync();

        Task<ICollection<FileSystemInfo>> PrepareResourcesAsync();
    }
}
