using System;
using System.IO;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder;
using Installer.Core.Models.Enums;
using Xunit;

namespace Installer.Tests.Core
{
    public sealed class FileSystemOperationsTests : IDisposable
    {
        private readonly TempDirectory _dir = new TempDirectory();

        public void Dispose() => _dir.Dispose();

        [Fact]
        public async Task CopyIfNewerDecompressAndDeleteFolderFollowTheirOwnRules()
        {
            // Copy if newer: only an older destination is replaced.
            var source = _dir.File("source.txt", "new");
            var newer = _dir.File("newer.txt", "newer");
            var older = _dir.File("older.txt", "older");
            File.SetLastWriteTime(newer, DateTime.Now.AddHours(1));
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
            await new CopyFileIfNewerOperation(source, newer).RunAsync();
            await new CopyFileIfNewerOperation(source, older).RunAsync();
            Assert.Equal("newer", File.ReadAllText(newer));
            Assert.Equal("new", File.ReadAllText(older));

            // Decompress: a zip is extracted into the destination; a file that isn't an archive fails.
            var zip = _dir.Zip("drivers.zip", "Graphics/igd.inf");
            var output = Path.Combine(_dir.Root, "output");
            Assert.Equal(OperationResult.Success, (await new DecompressFileOperation(zip, output).RunAsync()).OperationResult);
            Assert.True(File.Exists(Path.Combine(output, "Graphics", "igd.inf")));
            Assert.Equal(OperationResult.FatalFailure, (await new DecompressFileOperation(source, output).RunAsync()).OperationResult);

            // Delete folder: a folder still holding files stays unless deleting a non-empty one is allowed.
            var graphics = Path.Combine(output, "Graphics");
            await new DeleteFolderOperation(graphics, deleteFolderIsNotEmpty: false).RunAsync();
            Assert.True(Directory.Exists(graphics));
            await new DeleteFolderOperation(graphics).RunAsync();
            Assert.False(Directory.Exists(graphics));
        }
    }
}
