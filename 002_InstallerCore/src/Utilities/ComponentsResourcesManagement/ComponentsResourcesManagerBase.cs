using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Installer.Core.Utilities.ComponentsResourcesManagement
{
    /// <summary>
    /// A singleton resources manager: a derived class prepares its resources (files or folders)
    /// and adds each one to <see cref="PreparedResources"/>.
    /// </summary>
    /// <typeparam name="T">The derived manager.</typeparam>
    public abstract class ComponentsResourcesManagerBase<T> : SingletonBase<T>, IResourcesManager where T : new()
    {
        protected ICollection<FileSystemInfo> PreparedResources { get; } = new List<FileSystemInfo>();

        public abstract Task<int> GetResourcesAmountAsync();

        /// <summary>
        /// Prepares the resources again and returns those this run prepared.
        /// </summary>
        public async Task<ICollection<FileSystemInfo>> PrepareResourcesAsync()
        {
            PreparedResources.Clear();
            await PrepareResourcesForBeingUsedAsync().ConfigureAwait(false);
            return new List<FileSystemInfo>(PreparedResources);
        }

        protected abstract Task PrepareResourcesForBeingUsedAsync();
    }
}
