using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Helpers;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.Factory;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Files.CopyFiles;
using Installer.Core.Utilities.Logging;
using System.IO;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Helpers
{
    /// <summary>
    /// Counts amount of space required to install a specified INF file.
    /// </summary>
    public partial class InfInstallationSizeCounter
    {
        private readonly IInfFile _infFile;

        /// <summary>
        /// Constructs a <see cref="InfInstallationSizeCounter"/>.
        /// </summary>
        /// <param name="infFile">INF file for counting the required space.</param>
        public InfInstallationSizeCounter(IInfFile infFile)
        {
            _infFile = infFile ?? throw new ArgumentNullException(nameof(infFile));
        }

        /// <summary>
        /// Does conversation of a value of bytes to megabytes.
        /// </summary>
        /// <param name="bytes">Value to convert from.</param>
        /// <returns>Value that is converted from bytes to megabytes.</returns>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // The division is done in float, so large byte counts lose precision before the result
            // is widened to double. For example, 10485760 bytes gives 10.0.
            return ((float)bytes / 1024 / 1024);
        }

        /// <summary>
        /// Gets amount of installation size of a specific INF file for a specific device.
        /// </summary>
        /// <returns>Required installation size of the specified INF file.</returns>
        public virtual long GetInstallationSize(IDevice device)
        {
            // Any failure, including a null device, is logged and turns into a size of 0 instead
            // of an exception. Callers cannot tell a failure apart from a package that needs no
            // space.
            try
            {
                if (device is null)
                {
                    throw new ArgumentNullException(nameof(device));
                }

                Logger.Message("Checking how much space needs the specified .INF file. Path = " + _infFile.InfFilePath);

                // We need to calculate the following things:
                // 1) How much disk space does a main inf file copy.
                var requiredDiskSpaceByMainFile = GetRequiredDiskSpaceForMainFile(_infFile, device);

                // 2) How much disk space does does the main inf file copy which is going to be installed.
                // (actually, this inf file is from graphics driver so it doesn't have sections to install
                // for any other devices, but we have to do this check to make things right)
                var requiredDiskSpaceByAdditionalComponents = GetAdditionalComponents(device).Select(c => GetRequiredDiskSpaceForMainFile(c, device)).Sum();

                // How much disk space it takes in sum.
                var totalRequiredInstallationSize = requiredDiskSpaceByMainFile + requiredDiskSpaceByAdditionalComponents;

                // Extra 10% is needed to make sure that the disk would have enough space.
                long requiredDiskSpaceInSum = totalRequiredInstallationSize + totalRequiredInstallationSize * 10 / 100;

                Logger.Message("Checking how much disk space needs the specified .INF file has completed.");

                return requiredDiskSpaceInSum;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                Logger.Message("Checking how much disk space needs the specified .INF file has failed.");
            }

            return 0;
        }

        private long CheckFilesSizeForCopyFilesSections(ICollection<CopyFilesSection> copyFilesSections)
        {
            try
            {
                if (copyFilesSections is null)
                {
                    throw new ArgumentNullException(nameof(copyFilesSections));
                }

                long requiredSizeForSpecifiedSection = 0;

                foreach (CopyFilesSection copyFilesSection in copyFilesSections)
                {
                    foreach (var copyFilesListEntry in copyFilesSection.CopyFilesListEntries)
                    {
                        // A section with no matching DestinationDirs entry gives null. The path
                        // then collapses to the bare file name, which is resolved against the
                        // current directory.
                        string? destinationDirectory = GetCopyFilesDestination(copyFilesSection.CopyFilesSectionName);

                        string filePath = Path.Combine(destinationDirectory ?? string.Empty, copyFilesListEntry.DestinationFileName);

                        // A file not yet at its destination is counted by its copy beside the INF,
                        // which the install copies there.
                        if (!File.Exists(filePath))
                        {
                            filePath = Path.Combine(Path.GetDirectoryName(_infFile.InfFilePath) ?? string.Empty, copyFilesListEntry.DestinationFileName);
                        }

                        if (File.Exists(filePath))
                        {
                            requiredSizeForSpecifiedSection += DiskManagementHelpers.GetSizeOfFile(filePath);
                        }
                    }
                }

                return requiredSizeForSpecifiedSection;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return 0;
        }

        private long CheckFileSizeForFileName(string fileName)
        {
            try
            {
                if (fileName is null)
                {
                    throw new ArgumentNullException(nameof(fileName));
                }

                var destinationDirsSection = _infFile.DestinationDirsSection;

                // Without a DefaultDestDir there is no directory to resolve a bare file name
                // against. The exception is caught below and the file counts as 0 bytes.
                if (destinationDirsSection?.DefaultDestDir?.Directory is null)
                {
                    throw new InvalidOperationException("The DestinationDirs section does not contain DefaultDestDirId for fileName: " + fileName);
                }

                string filePath = Path.Combine(destinationDirsSection.DefaultDestDir.Directory.FullName, fileName);

                // As for the CopyFiles sections, a file not yet there is counted beside the INF.
                if (!File.Exists(filePath))
                {
                    filePath = Path.Combine(Path.GetDirectoryName(_infFile.InfFilePath) ?? string.Empty, fileName);
                }

                if (File.Exists(filePath))
                {
                   return DiskManagementHelpers.GetSizeOfFile(filePath);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return 0;
        }

        private string? GetCopyFilesDestination(string copyFileSectionName)
        {
            try
            {
                if (copyFileSectionName is null)
                {
                    throw new ArgumentNullException(nameof(copyFileSectionName));
                }

                // Section names are matched case-insensitively, and the first matching entry wins
                // when several share the same name.
                var entry = _infFile.DestinationDirsSection?.DestinationDirsEntries?.FirstOrDefault(ent => ent.FileListName?.Equals(copyFileSectionName, StringComparison.OrdinalIgnoreCase) == true);

                return entry?.Directory?.FullName;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return null;
        }
    }
}
