/*
 * Copies files and whole directory trees under a chosen CopyOption and reports what was written.
 * Both public directory methods replace the static _copiedResources list; CopyFiles and the
 * recursive CopyDirectory then add each target folder and file to it, and the list is returned.
 * Because that list is shared static state, calls running at the same time would write into one
 * list. At each level exceptions are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Extensions
{
    public static class FileOperationsExtensions
    {
        /// <summary>
        /// Rules CopyTo applies when deciding whether to write the destination file.
        /// </summary>
        public enum CopyOption
        {
            CopyIfDoesntExist,

            Overwrite,

            CopyOnlyIfNewer
        }

        /// <summary>
        /// Collects the results of the current directory copy. It is replaced rather than cleared
        /// at the start of each public directory copy, so a list returned earlier is not changed by
        /// later calls.
        /// </summary>
        private static List<FileSystemInfo> _copiedResources = new List<FileSystemInfo>();

        /// <summary>
        /// Copies the files and subfolders inside source directly into target, with no folder named
        /// after source, and creates target if it is missing. The result lists the copied files and
        /// each created subfolder, but not target itself.
        /// </summary>
        public static ICollection<FileSystemInfo> CopyContentOfDirectoryTo(this DirectoryInfo sourceDirectoryInfo,
            DirectoryInfo targetDirectoryInfo, CopyOption copyOptions = CopyOption.Overwrite)
        {
            // The list is replaced before the argument checks, so even a call that throws leaves a
            // fresh empty list in place.
            _copiedResources = new List<FileSystemInfo>();

            if (sourceDirectoryInfo == null) throw new ArgumentNullException(nameof(sourceDirectoryInfo));
            if (targetDirectoryInfo == null) throw new ArgumentNullException(nameof(targetDirectoryInfo));

            try
            {
                CreateDirectoryIfDoesntExist(targetDirectoryInfo);

                var copiedFiles = CopyFiles(sourceDirectoryInfo, targetDirectoryInfo, copyOptions);
                _copiedResources.AddRange(copiedFiles);

                // Errors stop the copy; they are logged and passed on, so the caller sees the
                // failure.
                foreach (var subDir in sourceDirectoryInfo.GetDirectories()) subDir.CopyDirectory(targetDirectoryInfo, copyOptions);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }

            return _copiedResources;
        }

        /// <summary>
        /// Copies source as a folder: target\&lt;source name&gt; is created and listed first, then
        /// its content is added recursively. Null checks and logging happen inside CopyDirectory.
        /// </summary>
        public static ICollection<FileSystemInfo> CopyDirectoryWithContentTo(this DirectoryInfo sourceDirectoryInfo,
            DirectoryInfo targetDirectoryInfo, CopyOption copyOptions = CopyOption.Overwrite)
        {
            _copiedResources = new List<FileSystemInfo>();

            sourceDirectoryInfo.CopyDirectory(targetDirectoryInfo, copyOptions);

            return _copiedResources;
        }

        /// <summary>
        /// Returns true for every known option, also when the destination was left untouched; false
        /// comes only from a value outside the enum. For example, with CopyIfDoesntExist and an
        /// existing destination nothing is copied, yet true is returned and CopyFiles lists the
        /// destination file.
        /// </summary>
        public static bool CopyTo(this FileInfo sourceFile, FileInfo destinationFile, CopyOption copyOptions = CopyOption.Overwrite)
        {
            if (sourceFile == null) throw new ArgumentNullException(nameof(sourceFile));
            if (destinationFile == null) throw new ArgumentNullException(nameof(destinationFile));

            switch (copyOptions)
            {
                case CopyOption.Overwrite:
                    CreateDestinationFolderIfDoesntExist(destinationFile);
                    sourceFile.CopyTo(destinationFile.FullName, true);
                    return true;
                case CopyOption.CopyIfDoesntExist:
                    if (!destinationFile.Exists)
                    {
                        CreateDestinationFolderIfDoesntExist(destinationFile);
                        sourceFile.CopyTo(destinationFile.FullName);
                    }

                    return true;
                case CopyOption.CopyOnlyIfNewer:
                    // Copies when the destination is missing or its last write time is earlier
                    // than the source's; equal times are skipped. Overwrite is passed as true so
                    // the older file can be replaced.
                    if (!destinationFile.Exists ||
                        IsOlderThan(destinationFile, sourceFile))
                    {
                        CreateDestinationFolderIfDoesntExist(destinationFile);
                        sourceFile.CopyTo(destinationFile.FullName, true);
                    }

                    return true;
            }

            return false;
        }

        private static void CreateDestinationFolderIfDoesntExist(FileInfo destinationFile)
        {
            var destinationDirectory = destinationFile.Directory;
            // Directory is null for a root path, and the null-conditional then skips creation.
            if (destinationDirectory?.Exists == false)
                destinationDirectory.Create();
        }

        private static void CopyDirectory(this DirectoryInfo sourceDirectoryInfo, DirectoryInfo targetDirectoryInfo,
            CopyOption copyOptions)
        {
            if (sourceDirectoryInfo == null) throw new ArgumentNullException(nameof(sourceDirectoryInfo));
            if (targetDirectoryInfo == null) throw new ArgumentNullException(nameof(targetDirectoryInfo));

            try
            {
                // The new folder keeps the source folder's name: copying C:\a\logs into D:\b gives
                // D:\b\logs.
                var newTargetDirectoryInfo =
                    new DirectoryInfo(Path.Combine(targetDirectoryInfo.FullName, sourceDirectoryInfo.Name));

                CreateDirectoryIfDoesntExist(newTargetDirectoryInfo);
                _copiedResources.Add(newTargetDirectoryInfo);

                var copiedFiles = CopyFiles(sourceDirectoryInfo, newTargetDirectoryInfo, copyOptions);
                _copiedResources.AddRange(copiedFiles);

                // Depth-first: each subfolder is created and filled before the next sibling is
                // visited, and all of them add to the same static list.
                foreach (var subDir in sourceDirectoryInfo.GetDirectories()) subDir.CopyDirectory(newTargetDirectoryInfo, copyOptions);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }

        private static ICollection<FileInfo> CopyFiles(this DirectoryInfo sourceDirectoryInfo,
            DirectoryInfo targetDirectoryInfo, CopyOption copyOptions)
        {
            var copiedTargetFiles = new List<FileInfo>();
            foreach (var file in sourceDirectoryInfo.GetFiles())
            {
                var fullName = Path.Combine(targetDirectoryInfo.FullName, file.Name);

                try
                {
                    var destinationFile = new FileInfo(fullName);
                    var copied = file.CopyTo(destinationFile, copyOptions);

                    if (copied)
                    {
                        // Refresh reloads the destination's attributes, so the returned FileInfo
                        // shows the copied size and times rather than the state from before the
                        // copy.
                        destinationFile.Refresh();
                        copiedTargetFiles.Add(destinationFile);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception);
                    // A failing file stops the copy and is passed on, so the copy isn't taken for
                    // a whole one.
                    throw;
                }
            }

            return copiedTargetFiles;
        }

        private static void CreateDirectoryIfDoesntExist(DirectoryInfo targetDirectoryInfo)
        {
            if (!Directory.Exists(targetDirectoryInfo.FullName)) Directory.CreateDirectory(targetDirectoryInfo.FullName); // In case directory for copied file doesn't exist.
        }

        private static bool IsOlderThan(FileSystemInfo file, FileSystemInfo otherFile)
        {
            // Compares local last-write times and is true only when file is strictly older.
            return file.LastWriteTime < otherFile.LastWriteTime;
        }
    }
}
