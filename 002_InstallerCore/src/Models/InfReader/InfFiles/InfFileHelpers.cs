/*
 * Reads INF content through SetupApi wrappers, using the handle held by an InfFileInfoSet. A
 * section read first takes the line count, which separates a missing section (-1) from an empty
 * one (0). It then walks the lines from the first line using find-next and tags each parsed line
 * with its section name. The existence and emptiness checks and the install-section name gatherer
 * log exceptions and return null or an empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.Sections;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.InfReader.InfFiles
{
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class InfFileHelpers
    {
        /// <summary>
        /// Returns a SectionBase on every path. A missing section gives one holding only its name,
        /// a failure gives an empty one, and otherwise Directives holds every non-null line in file
        /// order. isKeyField is passed through to the line reader.
        /// </summary>
        public static SectionBase? GetInfSectionData(InfFileInfoSet infInfoSet, string sectionName, bool isKeyField = true)
        {
            var directives = new List<DirectiveBase>();

            try
            {
                if (sectionName is null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                if (infInfoSet is null)
                {
                    throw new ArgumentNullException(nameof(infInfoSet));
                }

                // Each read of InfHandle can reopen the file if the info set was disposed or its
                // handle is zero.
                var count = GetSectionLinesCount(infInfoSet.InfHandle, sectionName);

                // Null means the section does not exist; an empty section with count 0 carries on
                // and still reads the first line.
                if (count == null)
                {
                    return new SectionBase
                    {
                        SectionName = sectionName
                    };
                }

                var context = SetupApi.FindFirstLine(infInfoSet.InfHandle, sectionName);
                var line = SetupApi.GetSectionLine(ref context, isKeyField);
                if (line != null)
                {
                    line.SectionName = sectionName;
                    directives.Add(line);
                }

                while (SetupApi.FindNextLine(ref context, count.Value))
                {
                    var sectionLine = SetupApi.GetSectionLine(ref context, isKeyField);
                    if (sectionLine != null)
                    {
                        sectionLine.SectionName = sectionName;
                        directives.Add(sectionLine);
                    }
                }

                return new SectionBase
                {
                    SectionName = sectionName,
                    Directives = directives
                };
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // We want return not null result.
            return new SectionBase();
        }

        /// <summary>
        /// Returns true only for a zero line count. A missing section with count -1 returns false,
        /// and a null section name or any other failure returns null.
        /// </summary>
        public static bool? IsSectionEmpty(IntPtr infHandle, string sectionName)
        {
            try
            {
                if (sectionName is null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                var lineCount = SetupApi.GetLineCount(infHandle, sectionName);

                if (lineCount == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while checking if section is empty. SectionName = \"{sectionName ?? ConstantsCommon.NullString}\".");
            }

            return null;
        }

        /// <summary>
        /// A count of -1 means the section is missing; 0 or more means it exists, even when it has
        /// no lines.
        /// </summary>
        public static bool? IsSectionExist(IntPtr infHandle, string sectionName)
        {
            try
            {
                if (sectionName is null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                var lineCount = SetupApi.GetLineCount(infHandle, sectionName);

                // If section do not exist GetLinesCount return -1.
                if (lineCount == -1)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while checking if section exists. SectionName = \"{sectionName ?? ConstantsCommon.NullString}\".");
            }

            return null;
        }

        /// <summary>
        /// Flattens the install section names of all model entries across every models section,
        /// skipping null entries and empty names. Duplicates are kept and order follows the models
        /// sections. A null file is logged and gives an empty list.
        /// </summary>
        public static ICollection<string>? GetInstallSectionNames(IInfFile infFile)
        {
            try
            {
                if (infFile is null)
                {
                    throw new ArgumentNullException(nameof(infFile));
                }

                var installSectionNames = new List<string>();

                var modelsEntries = infFile.ModelsSections.SelectMany(s => s.ModelsEntries);

                foreach (var entry in modelsEntries)
                {
                    if (entry is null || string.IsNullOrEmpty(entry.InstallSectionName))
                    {
                        continue;
                    }

                    installSectionNames.Add(entry.InstallSectionName);
                }

                return installSectionNames;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while getting install section name. InfFilePath = \"{infFile?.InfFilePath ?? ConstantsCommon.NullString}\".");
            }

            return new List<string>();
        }

        /// <summary>
        /// Logs a warning for both missing and empty sections but returns null only for a missing
        /// one, so callers can still read an empty section.
        /// </summary>
        private static int? GetSectionLinesCount(IntPtr infHandle, string sectionName)
        {
            var result = SetupApi.GetLineCount(infHandle, sectionName);
            if (result == -1)
            {
                Logger.Warning($"The specified section does not exist. SectionName = \"{sectionName}\".");
                return null;
            }
            else if (result == 0)
            {
                Logger.Warning($"The specified section is empty. SectionName = \"{sectionName}\".");
            }

            return result;
        }
    }
}
