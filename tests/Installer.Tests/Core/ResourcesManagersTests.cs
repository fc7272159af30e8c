/*
 * Checks that ExtraComponentsResourcesManager turns the files of its extras folder into components
 * placed in the installer temp folder. The test points the static ExtrasDirectory at a
 * TempDirectory tree and puts the old value back in finally, because the value is shared by every
 * user of the manager. Disposing the test class deletes the tree and the installer temp folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Utilities.ComponentsResourcesManagement;
using Xunit;

namespace Installer.Tests.Core
{
    /// <summary>
    /// Under the test host the program's folder is the .NET install folder, so the driver
    /// managers can't be given files beside the program; the extras folder can be pointed here.
    /// </summary>
    public sealed class ResourcesManagersTests : IDisposable
    {
        private readonly TempDirectory _dir = new TempDirectory();

        /// <summary>
        /// Folder under the system temp path that every component's InstallerPath must start with.
        /// </summary>
        private static string InstallerTemp => Path.Combine(Path.GetTempPath(), global::Installer.Core.Constants.TempFolderSubDirectory);

        public void Dispose() => _dir.Dispose();

        [Fact]
        public async Task ExtrasFilesBesideTheProgramBecomeComponentsOfTheirKindInTheTempFolder()
        {
            // One named exe is expected to become an ExecutableComponent and the msi an
            // MsiPackageComponent; other exes become ExtrasComponent. The zip contributes its
            // inner Packed.exe, and readme.txt yields nothing.
            _dir.File("Extras/DriverAndSupportAssistant.exe");
            _dir.File("Extras/IgccNext.msi");
            _dir.File("Extras/Tool.exe");
            _dir.File("Extras/readme.txt");
            _dir.Zip("Extras/Packed.zip", "Packed.exe");
            var previous = ExtraComponentsResourcesManager.ExtrasDirectory;
            ExtraComponentsResourcesManager.ExtrasDirectory = new DirectoryInfo(Path.Combine(_dir.Root, "Extras"));
            try
            {
                var components = await ExtraComponentsResourcesManager.Instance.GetEmbeddedComponentsAsync();

                Assert.Equal(
                    new[] { "DriverAndSupportAssistant.exe ExecutableComponent", "IgccNext.msi MsiPackageComponent", "Packed.exe ExtrasComponent", "Tool.exe ExtrasComponent" },
                    components.Select(c => $"{Path.GetFileName(c.InstallerPath)} {c.GetType().Name}").OrderBy(s => s, StringComparer.Ordinal));
                Assert.All(components, c => Assert.True(File.Exists(c.InstallerPath) && c.InstallerPath.StartsWith(InstallerTemp, StringComparison.Ordinal)));
            }
            finally
            {
                ExtraComponentsResourcesManager.ExtrasDirectory = previous;
            }
        }
    }
}
