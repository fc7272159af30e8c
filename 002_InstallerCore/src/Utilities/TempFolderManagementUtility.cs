using Installer.Core.Extensions;
using Installer.Core.Utilities.Logging;
using Microsoft.VisualBasic.FileIO;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Provides tools for generate temporary folder for the current system user and manage files
    /// placed inside temporary folder.
    /// </summary>
    public sealed class TempFolderManagementUtility : SingletonBase<TempFolderManagementUtility>, IDisposable
    {
        private readonly string _customTempFolderName;

        /// <summary>
        /// Initializes temporary folder manager.
        /// </summary>
        public TempFolderManagementUtility()
        {
            // Every new instance first deletes any existing temp folder, so files left
            // from an earlier run are removed.
            DeleteTempFolder();
        }

        /// <summary>
        /// Initializes temporary folder manager with a custom name.
        /// </summary>
        public TempFolderManagementUtility(string customTempFolderName)
        {
            // The name is set first, so the deletion below clears the custom folder.
            _customTempFolderName = customTempFolderName;
            DeleteTempFolder();
        }

        /// <summary>
        /// Deletes instance temporary folder.
        /// </summary>
        public void Dispose()
        {
            DeleteTempFolder();
        }

        /// <summary>
        /// Copies file to the specified subfolder inside the temporary folder.
        /// </summary>
        /// <param name="sourceFile">A source file.</param>
        /// <param name="targetSubDirectoryName">The name of the subdirectory where the file will be stored.</param>
        /// <returns>Information about the file copy.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="Exception"></exception>
        public FileInfo CopyFileToTempSubDirectory(FileInfo sourceFile, string targetSubDirectoryName)
        {
            if (sourceFile is null)
                throw new ArgumentNullException(nameof(sourceFile));

            try
            {
                PrepareSubDirectory(targetSubDirectoryName);

                var targetFilePath = Path.Combine(GetTempSubDirectory(targetSubDirectoryName).FullName, sourceFile.Name);
                // Overwrites any existing file with the same name in the subfolder.
                return sourceFile.CopyTo(targetFilePath, true);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Copies directory to the specified subfolder inside the temporary folder.
        /// </summary>
        /// <param name="sourceDirectory">A source directory.</param>
        /// <param name="targetSubDirectoryName">The name of the subdirectory where the directory will be stored.</param>
        /// <returns>Information about the directory copy.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<DirectoryInfo> CopyDirectoryToTempSubDirectoryAsync(DirectoryInfo sourceDirectory, string targetSubDirectoryName)
        {
            if (sourceDirectory is null)
                throw new ArgumentNullException(nameof(sourceDirectory));

            try
            {
                PrepareSubDirectory(targetSubDirectoryName);
                var tempSubDirectory = GetTempSubDirectory(targetSubDirectoryName);

                await Task.Run(() => sourceDirectory.CopyDirectoryWithContentTo(tempSubDirectory, FileOperationsExtensions.CopyOption.Overwrite))
                    .ConfigureAwait(false);

                // Assumes the copy places the source folder itself inside the subfolder, under its
                // own name.
                return new DirectoryInfo(Path.Combine(tempSubDirectory.FullName, sourceDirectory.Name));
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }

        /// <summary>
        /// Extracts all files from .zip to the specified subfolder inside the temporary folder.
        /// </summary>
        /// <param name="zipFilePath">A source .zip file.</param>
        /// <param name="targetSubDirectoryName">The name of the subdirectory where the files will be stored.</param>
        /// <returns>Information of the directory containing the extracted files.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<DirectoryInfo> ExtractFilesToTempSubDirectoryAsync(FileInfo zipFilePath, string targetSubDirectoryName)
        {
            if (zipFilePath is null)
                throw new ArgumentNullException(nameof(zipFilePath));

            if(!zipFilePath.Exists)
                throw new ArgumentException("The given .zip file doesn't exist");

            try
            {
                PrepareSubDirectory(targetSubDirectoryName);
                var tempSubDirectory = GetTempSubDirectory(targetSubDirectoryName);

                // Existing files are overwritten, so extracting again into the same subfolder
                // replaces the earlier contents.
                await Task.Run(() => ZipFile.ExtractToDirectory(zipFilePath.FullName, tempSubDirectory.FullName, true))
                    .ConfigureAwait(false);

                return tempSubDirectory;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }

        private DirectoryInfo GetTempDirectory()
        {
            var placeForTemp = Path.GetTempPath();
            // A custom folder name takes precedence over the shared default name.
            var tempFolder = _customTempFolderName ?? Constants.TempFolderSubDirectory;

            return new DirectoryInfo(Path.Combine(placeForTemp, tempFolder));
        }

        private void PrepareSubDirectory(string subDirectoryName)
        {
            // Rejects null, empty or whitespace names before any folder is created.
            if (string.IsNullOrWhiteSpace(subDirectoryName))
                throw new ArgumentException("None subdirectory name");

            var tempDirectory = GetTempDirectory();

            if (!tempDirectory.Exists)
                tempDirectory.Create();

            var tempSubDirectory = GetTempSubDirectory(subDirectoryName);

            if (!tempSubDirectory.Exists)
                tempSubDirectory.Create();
        }

        private DirectoryInfo GetTempSubDirectory(string subDirectoryName)
        {
            var parentDirectory = GetTempDirectory().FullName;
            return new DirectoryInfo(Path.Combine(parentDirectory, subDirectoryName));
        }

        /// <summary>
        /// Deletion errors are logged and swallowed, so construction and Dispose never throw
        /// because of a locked or missing folder.
        /// </summary>
        private void DeleteTempFolder()
        {
            try
            {
                var tempDirectory = GetTempDirectory();

                if (!tempDirectory.Exists)
                    return;

                try
                {
                    FileSystem.DeleteDirectory(tempDirectory.FullName, DeleteDirectoryOption.DeleteAllContents);
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception);
                }
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }
        }
    }
}
