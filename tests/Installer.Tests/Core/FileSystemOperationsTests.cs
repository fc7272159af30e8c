/*
 * Checks single file-system operations against a fresh temporary folder that is removed when the
 * test class is disposed. The operations are copying a file only over an older one, unzipping,
 * copying a folder and deleting a folder. Each test builds its files through the TempDirectory
 * helper and runs one operation with RunAsync. It then checks either the disk or the returned
 * OperationResult.
 */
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
        public async Task CopyIfNewerReplacesAnOlderDestination()
        {
            var source = _dir.File("source.txt", "new");
            var older = _dir.File("older.txt", "older");
            // Backdating the destination by an hour makes the source the newer file, so the copy
            // is expected to overwrite it.
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));

            await new CopyFileIfNewerOperation(source, older).RunAsync();

            Assert.Equal("new", File.ReadAllText(older));
        }

        [Fact]
        public async Task DecompressExtractsAZipAndFailsOnAFileThatIsNotAnArchive()
        {
            // The archive holds a single entry, Graphics/igd.inf, whose folder must be recreated
            // under the output folder.
            var zip = _dir.Zip("drivers.zip", "Graphics/igd.inf");
            var output = Path.Combine(_dir.Root, "output");

            Assert.Equal(OperationResult.Success, (await new DecompressFileOperation(zip, output).RunAsync()).OperationResult);
            Assert.True(File.Exists(Path.Combine(output, "Graphics", "igd.inf")));
            // A plain text file is not a zip archive, so the same operation type is expected to
            // report FatalFailure for it.
            Assert.Equal(OperationResult.FatalFailure, (await new DecompressFileOperation(_dir.File("plain.txt"), output).RunAsync()).OperationResult);
        }

        [Fact]
        public async Task CopyFolderFailsWhenOneOfItsFilesCannotBeCopied()
        {
            var source = Path.GetDirectoryName(_dir.File("Graphics/igd.inf"));
            var output = Path.Combine(_dir.Root, "output");
            // A folder already sitting at the path where igd.inf would be copied makes that one
            // file copy fail, and that must fail the whole folder copy.
            Directory.CreateDirectory(Path.Combine(output, "Graphics", "igd.inf"));

            Assert.Equal(OperationResult.FatalFailure, (await new CopyFolderOverwriteOperation(source, output).RunAsync()).OperationResult);
        }

        [Fact]
        public async Task DeleteFolderKeepsAFolderHoldingFilesUnlessThatIsAllowed()
        {
            var graphics = Path.GetDirectoryName(_dir.File("Graphics/igd.inf"));
            // Two GetDirectoryName calls give the Audio folder, which holds no files directly,
            // only the x64 subfolder with a file in it.
            var audio = Path.GetDirectoryName(Path.GetDirectoryName(_dir.File("Audio/x64/audio.sys")));

            // With deleteFolderIfNotEmpty false, neither folder is removed, whether its file sits
            // directly inside or one level down. The constructor without the flag then does delete
            // Graphics.
            await new DeleteFolderOperation(graphics, deleteFolderIfNotEmpty: false).RunAsync();
            await new DeleteFolderOperation(audio, deleteFolderIfNotEmpty: false).RunAsync();
            Assert.True(Directory.Exists(graphics));
            Assert.True(Directory.Exists(audio));
            await new DeleteFolderOperation(graphics).RunAsync();
            Assert.False(Directory.Exists(graphics));
        }
    }
}
