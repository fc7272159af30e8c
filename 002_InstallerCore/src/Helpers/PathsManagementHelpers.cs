/*
 * Checks and enumerates paths on disk: tests for file existence and extension, recursive file
 * listing with a depth limit, filtering out paths inside special folders named in Constants, and
 * creating or deleting single files. Failures after the argument checks are mostly logged and
 * turned into false, an empty list or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Helpers
{
    public static class PathsManagementHelpers
    {
        /// <summary>
        /// A missing file is logged as an error before false is returned.
        /// </summary>
        public static bool IsFileExists(string path)
        {
            if (File.Exists(path)) return true;

            Logger.Error($"The specified file does not exist. Path = \"{path}\".");
            return false;
        }

        /// <summary>
        /// Matches any extension: the name "setup" finds setup.exe or setup.ini in that directory
        /// only, not in its subfolders.
        /// </summary>
        public static bool IsFileWithoutExtensionExists(string directory, string fileNameWithoutExtension)
        {
            if (!Directory.Exists(directory) || string.IsNullOrEmpty(fileNameWithoutExtension)) return false;

            return Directory.GetFiles(directory, fileNameWithoutExtension + ".*").Length != 0;
        }

        /// <summary>
        /// extension must include the dot, as Path.GetExtension returns it: ".exe" matches "a.EXE",
        /// while "exe" never matches.
        /// </summary>
        public static bool IsCorrectExtenstion(string path, string extension)
        {
            path ??= string.Empty;
            var fileExtension = Path.GetExtension(path);

            return !string.IsNullOrEmpty(extension) &&
                   fileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase);
        }

        public static ICollection<string> EnumerateFilesInDirectory(string directory)
        {
            if (Directory.Exists(directory))
                return Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories).ToList();

            Logger.Warning($"The specified directory does not exist. Directory = \"{directory ?? string.Empty}\".");
            return new List<string>();
        }

        /// <summary>
        /// depth counts subfolder levels below root: 0 returns only root's own files, and 1 adds
        /// the files of its direct subfolders. Subfolder results come before root's files. A
        /// missing root or a null pattern throws; later errors are logged and give an empty list.
        /// </summary>
        public static ICollection<string> GetFiles(string rootDirectory, string filesSearchPattern, int depth)
        {
            if (!Directory.Exists(rootDirectory)) throw new DirectoryNotFoundException();
            if (filesSearchPattern == null) throw new ArgumentNullException(nameof(filesSearchPattern));

            try
            {
                var results = new List<string>();

                foreach (var directory in Directory.EnumerateDirectories(rootDirectory))
                    if (depth > 0)
                    {
                        var result = GetFiles(directory, filesSearchPattern, depth - 1);
                        results.AddRange(result);
                    }

                results.AddRange(Directory.EnumerateFiles(rootDirectory, filesSearchPattern));
                return new List<string>(results);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return new List<string>();
        }

        /// <summary>
        /// Runs on the thread pool and drops any path that starts with a folder from
        /// UnsafeSpecialFoldersWithSubFolders or equals a folder from UnsafeSpecialFolders,
        /// comparing without case. The task result is null if filtering fails.
        /// </summary>
        public static Task<List<string>> FilterPathsInSafeDirectoryOnlyAsync(this ICollection<string> filePaths)
        {
            return Task.Run(() =>
            {
                try
                {
                    var pathsOutsideUnsafeDirectories = filePaths
                        .Where(i =>
                            !Constants.UnsafeSpecialFoldersWithSubFolders.Any(u =>
                                i.StartsWith(Environment.GetFolderPath(u), StringComparison.OrdinalIgnoreCase)))
                        .Where(i =>
                            !Constants.UnsafeSpecialFolders.Any(u =>
                                i.Equals(Environment.GetFolderPath(u), StringComparison.OrdinalIgnoreCase)))
                        .ToList();

                    return pathsOutsideUnsafeDirectories;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while removing paths that are in unsafe directories.");
                }

                return null;
            });
        }

        public static void CreateFileIfDoesNotExist(string filePath)
        {
            if (File.Exists(filePath)) return;

            // Make sure that path doesn't contain file name, so only directory (otherwise delete it).
            var directoryPath = Path.GetDirectoryName(filePath);
            if (File.Exists(directoryPath)) File.Delete(directoryPath);
            if (directoryPath != null && !Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);

            // The stream from File.Create is disposed at once so the new empty file is not left
            // open.
            File.Create(filePath).Dispose();
        }

        public static void DeleteFileIfExist(string filePath)
        {
            if (!File.Exists(filePath)) return;

            new FileInfo(filePath).Delete();
        }
    }
}
