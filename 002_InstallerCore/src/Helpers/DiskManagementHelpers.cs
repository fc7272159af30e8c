/*
 * Finds files and directories below a folder and adds up file sizes on disk. The lookup and size
 * methods log any exception and return null or 0 instead of throwing. The directory search checks
 * its input and lets errors through. SearchForDirectories passes an accept-all predicate to
 * SearchForDirectoriesThatSatisfyCondition, which either lists the whole tree at once or recurses
 * with the remaining depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core.Extensions;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.Kernel32Api;

namespace Installer.Core.Helpers
{
    public static class DiskManagementHelpers
    {
        private const string AnyDirectoryNamePattern = "*";

        /// <summary>
        /// Returns the full path of the first file with the given name anywhere under directory. It
        /// returns null when the name is empty, the directory is missing or no file matches; First
        /// throws when nothing matches, and the catch turns that into null.
        /// </summary>
        public static string GetFilePathInDirectorySubFolders(string directory, string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));
                if (!Directory.Exists(directory)) throw new DirectoryNotFoundException(nameof(directory));

                // We need only a name, not the whole path, because we're searching in sub files, so path will also
                // be checked.
                var expectedFileName = new FileInfo(fileName).Name;
                // When several files match, which one comes first depends on the order
                // Directory.GetFiles returns.
                return Directory
                    .GetFiles(directory, expectedFileName, SearchOption.AllDirectories)
                    .First();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return null;
        }

        /// <summary>
        /// A missing file only produces a warning and the size call still runs. Any exception makes
        /// the result 0, so 0 can mean either an empty file or a failure.
        /// </summary>
        public static long GetSizeOfFile(string path)
        {
            try
            {
                if (path == null) throw new ArgumentNullException(nameof(path));

                if (!File.Exists(path)) Logger.Warning($"Cannot measure size of the file. The specified path does not exists. Path = \"{path}\".");

                return Kernel32Api.GetFileSizeOnDisk(path);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return 0;
        }

        /// <summary>
        /// An exception on any path discards the sum so far and returns 0 for the whole set.
        /// </summary>
        public static long GetSizeOfFiles(ICollection<string> paths)
        {
            try
            {
                if (paths == null) throw new ArgumentNullException(nameof(paths));

                long size = 0;
                foreach (var path in paths)
                {
                    if (!File.Exists(path)) Logger.Warning($"Cannot measure size of the file. The specified path does not exists. Path = \"{path}\".");

                    size += Kernel32Api.GetFileSizeOnDisk(path);
                }

                return size;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return 0;
        }

        public static IEnumerable<string> SearchForDirectories(string parentDirectoryPath, int maxSearchDepth = -1)
        {
            bool SearchCondition(string _)
            {
                return true;
            }

            return SearchForDirectoriesThatSatisfyCondition(parentDirectoryPath, SearchCondition, maxSearchDepth);
        }

        /// <summary>
        /// Depth rules: a negative depth lists every descendant that passes the condition but never
        /// the parent itself; 0 tests only the parent; n &gt; 0 tests the parent and descendants
        /// down to n levels. For example, with depth 2 the parent is tested, then each child is
        /// searched with depth 1, which tests the child and its own children.
        /// </summary>
        public static IEnumerable<string> SearchForDirectoriesThatSatisfyCondition(string parentDirectoryPath,
            Predicate<string> searchedDirectoriesCondition, int maxSearchDepth = -1)
        {
            if (string.IsNullOrEmpty(parentDirectoryPath) || !Directory.Exists(parentDirectoryPath))
                throw new ArgumentException("Parent folder path is empty/doesn't exist");
            if (searchedDirectoriesCondition == null) throw new ArgumentNullException(nameof(searchedDirectoriesCondition));

            var doAllLookups = maxSearchDepth < 0;
            var results = new List<string>();
            if (doAllLookups)
            {
                results = GetAllSubdirectoriesThatSatisfyCondition(parentDirectoryPath, searchedDirectoriesCondition);
            }
            else
            {
                if (searchedDirectoriesCondition(parentDirectoryPath))
                {
                    results.Add(parentDirectoryPath);
                }

                // With depth 1 the parent and its direct children are tested. With depth 0 only the
                // parent is tested.
                if (maxSearchDepth == 0) return results;
                var topLevelDirectories = Directory
                    .GetDirectories(parentDirectoryPath, AnyDirectoryNamePattern, SearchOption.TopDirectoryOnly)
                    .ToList();
                // Depth 1 tests the children directly instead of recursing, which gives the same
                // result as recursing into each child with depth 0.
                if (maxSearchDepth - 1 == 0)
                {
                    var topLevelDirectoriesThatMatchCondition = topLevelDirectories.Where(d => searchedDirectoriesCondition(d));
                    results.AddRange(topLevelDirectoriesThatMatchCondition);
                    return results;
                }
                foreach (var topLevelDirectory in topLevelDirectories)
                {
                    var searchResultsForDirectory = SearchForDirectoriesThatSatisfyCondition(topLevelDirectory,
                        searchedDirectoriesCondition,
                        maxSearchDepth - 1);
                    results.AddRange(searchResultsForDirectory);
                }
            }

            return results;
        }

        private static List<string> GetAllSubdirectoriesThatSatisfyCondition(string parentDirectoryPath,
            Predicate<string> searchedDirectoriesCondition)
        {
            // SearchOption.AllDirectories returns descendants only, which is why the unlimited
            // search leaves out the parent.
            return Directory.GetDirectories(parentDirectoryPath, AnyDirectoryNamePattern, SearchOption.AllDirectories)
                .Where(d => searchedDirectoriesCondition(d))
                .ToList();
        }
    }
}
