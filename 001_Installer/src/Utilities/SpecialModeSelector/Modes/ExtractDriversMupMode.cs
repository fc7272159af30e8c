using Installer.Core.Helpers;
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    /// <summary>
    /// MuP Task mode implementation that extracts drivers from the Installer package.
    /// </summary>
    public class ExtractDriversMupMode : IMode
    {
        /// <summary>
        /// Takes the ExtractDrivers parameter value.
        /// </summary>
        /// <value>
        /// Directory path string where drivers need to be copied.
        /// </value>
        public static string ExtractDriverPath => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.SpecialMupMode?.Split('=')?[1]
            .Replace("\"", string.Empty, StringComparison.Ordinal);

        /// <summary>
        /// Indicates that the mode should be executed.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.SpecialMupMode?.Split('=').Length > 1 &&
                                      SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.SpecialMupMode
                                      .StartsWith("EXTRACTDRIVERS", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Indicates that the mode needs a graphical user interface.
        /// </summary>
        public bool NeedsUI => false;

        /// <summary>
        /// Indicates that the mode needs an automatic closing after execution.
        /// </summary>
        public bool AfterExecutionNeedsClosing => true;

        /// <summary>
        /// The log message that will be used on start of execution of the mode.
        /// </summary>
        public string LogOnStartMessage => @"ExtractDrivers mode has been started.";

        /// <summary>
        /// The log message that will be used on successful execution of the mode.
        /// </summary>
        public string LogOnSuccessMessage => @"ExtractDrivers mode has been successfully completed.";

        /// <summary>
        /// The log message that will be used on failure of execution of the mode.
        /// </summary>
        public string LogOnFailureMessage => @"ExtractDrivers mode failed.";

        /// <summary>
        /// Extracts all inf files and needed binaries of the Installer package to the given location.
        /// </summary>
        /// <returns>
        /// Return code of installation procedure that might indicate whether it was successful or not.
        /// </returns>
        public async Task<WinExitCodes> ExecuteModeAsync()
        {
            try
            {
                // An empty string here makes the Replace below throw, so a missing installer
                // location ends in the catch block and returns Error.
                var installerDir = GetInstallerDirectory()?.FullName ?? string.Empty;
                var allInfFiles = await DriversCollectionUtility.InstallerInfFiles;
                var unzippedDirs = await DriverResourcesManagementUtility.Instance.DirectoriesWithUnzippedDriverFiles;

                // A null collection skips this check and falls through to the loop, which then
                // iterates an empty list and returns Success having copied nothing.
                if (allInfFiles is {Count: 0})
                {
                    Logger.Error($"No drivers found. Checked location = \"{installerDir ?? "NULL"}\".");
                    return WinExitCodes.DRIVER_FILE_NOT_FOUND;
                }

                var sourceTargetList = new List<(DirectoryInfo, DirectoryInfo)>();

                foreach (var infFile in allInfFiles ?? new List<IInfFile>())
                {
                    // The folder holding each inf file is what gets copied, so every sibling
                    // binary and subfolder travels with it, not only the inf itself.
                    var sourceDir = (new FileInfo(infFile.InfFilePath))?.Directory;
                    // The inf folder is mirrored relative to the installer root, e.g.
                    // "C:\Inst\Drivers\Gpu" becomes "Drivers\Gpu". A folder outside the root (a
                    // package unzipped into the temporary folder) is mirrored relative to the
                    // unzipped folder that holds it.
                    var rootDir = sourceDir?.FullName.StartsWith(installerDir, StringComparison.OrdinalIgnoreCase) != false ? installerDir :
                        unzippedDirs.FirstOrDefault(dir => sourceDir.FullName.StartsWith(dir, StringComparison.OrdinalIgnoreCase)) ?? installerDir;
                    var relativeSourcePath = sourceDir?.FullName
                        .Replace(rootDir, string.Empty, StringComparison.OrdinalIgnoreCase)
                        .TrimStart('\\') ?? string.Empty;

                    // With an extract path of "D:\Out" and relative path "Drivers\Gpu", the target
                    // is "D:\Out\Production\Windows10-x64\Drivers\Gpu".
                    var extractPath = Path.Combine(ExtractDriverPath ?? string.Empty, "Production", "Windows10-x64", relativeSourcePath);

                    if (!Directory.Exists(extractPath))
                    {
                        // ReSharper disable once AssignNullToNotNullAttribute
                        Directory.CreateDirectory(path: extractPath);
                    }

                    var extractDir = new DirectoryInfo(extractPath);
                    sourceTargetList.Add((sourceDir, extractDir));
                }

                // Several inf files in one folder would otherwise copy that folder once per file.
                // Deduplication compares only the source path, so the first target seen for a
                // source wins.
                foreach (var dirTuple in sourceTargetList.Distinct(new TupleItemComparer()).ToList())
                {
                    Logger.Message(
                        $"Copying files from \"{dirTuple.Item1.FullName ?? "NULL"}\" to \"{dirTuple.Item2.FullName ?? "NULL"}\".");
                    // Overwrite is passed as true, so running the mode again into the same folder
                    // replaces files instead of throwing.
                    CopyFilesRecursively(
                        dirTuple.Item1,
                        dirTuple.Item2, 
                        true);
                }

                return WinExitCodes.SUCCESS;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while extracting drivers.");
            }

            return WinExitCodes.ERROR;
        }

        /// <summary>
        /// Directory where the executing assembly resides.
        /// </summary>
        /// <returns>
        /// Returns null if the location is not successfully found, otherwise a <see cref="DirectoryInfo"/> of installer root.
        /// </returns>
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private static DirectoryInfo GetInstallerDirectory()
        {

            var installerExeLocation = GeneralHelpers.GetInstallerExeLocation(false);
            return installerExeLocation == null ? null : new DirectoryInfo(installerExeLocation);
        }

        /// <summary>
        /// Copies files recursively from source to target location.
        /// </summary>
        /// <param name="source">
        /// <see cref="DirectoryInfo"/> of source location where files will be copied from.
        /// </param>
        /// <param name="target">
        /// <see cref="DirectoryInfo"/> of target location where files will be copied to.
        /// </param>
        /// <param name="canBeOverwrite">
        /// Indication about whether the files in the subfolder (and the folder itself) can be overwritten (=true) or not (=false).
        /// </param>
        private static void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target, bool canBeOverwrite)
        {
            // Subfolders are created and filled before this folder's files are copied.
            // CreateSubdirectory does nothing if the folder already exists.
            foreach (var sourceSubDir in source.GetDirectories())
            {
                var targetSubDir = target.CreateSubdirectory(sourceSubDir.Name);
                CopyFilesRecursively(sourceSubDir, targetSubDir, canBeOverwrite);
            }

            foreach (var sourceFile in source.GetFiles())
            {
                var dst = Path.Combine(target.FullName, sourceFile.Name);
                sourceFile.CopyTo(dst, canBeOverwrite);
            }
        }
    }

    /// <summary>
    /// Two tuples count as equal when their source directory full paths match ordinally, with case
    /// significant. The target directory is ignored.
    /// </summary>
    public class TupleItemComparer : IEqualityComparer<(DirectoryInfo, DirectoryInfo)>
    {
        /// <summary>
        /// A null source on x gives false. A null source on y with a non-null x throws.
        /// </summary>
        public bool Equals((DirectoryInfo, DirectoryInfo) x, (DirectoryInfo, DirectoryInfo) y) =>
            (x.Item1?.FullName.Equals(y.Item1.FullName, StringComparison.Ordinal) ?? false);

        /// <summary>
        /// A null source hashes to -1, consistent with Equals never matching it.
        /// </summary>
        public int GetHashCode((DirectoryInfo, DirectoryInfo) obj) => obj.Item1?.FullName.GetHashCode(StringComparison.Ordinal) ?? -1;

    }

}
