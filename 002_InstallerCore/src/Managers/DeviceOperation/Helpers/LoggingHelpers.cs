/*
 * Formats the INF files chosen for installation and for removal into one indented log message and
 * passes it to Logger.Message. LogInfFilesAfterFinalSelection builds one section per list through
 * PrepareLogMsgAboutInfFiles, indents each section one tab deeper and joins them under a common
 * title. Both methods catch exceptions and report them through Logger.Exception, so formatting
 * failures are logged rather than thrown.
 */
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Text;

namespace Installer.Core.Managers.DeviceOperation.Helpers
{
    public static class LoggingHelpers
    {
        /// <summary>
        /// Extension on the install list, with the uninstall list as the second argument; a null
        /// list gives an empty section string, so that section simply drops out of the message.
        /// </summary>
        public static void LogInfFilesAfterFinalSelection(this ICollection<IInfFile> infFilesToInstall, ICollection<IInfFile> infFilesToUninstall)
        {
            try
            {
                StringBuilder logMessageBuilder = new StringBuilder();
                logMessageBuilder.AppendLine();
                logMessageBuilder.Append("List of the INF files after final selection:");
                string logMessageInstallFiles = PrepareLogMsgAboutInfFiles(infFilesToInstall, "These files will be install:");
                string logMessageUninstallFiles = PrepareLogMsgAboutInfFiles(infFilesToUninstall, "These files will be uninstall:");
                // Replacing each newline with newline plus tab pushes every line of the section
                // one tab deeper, so a "\t{" line becomes "\t\t{" under the title.
                logMessageBuilder.Append(logMessageInstallFiles.Replace(Environment.NewLine, Environment.NewLine + "\t", StringComparison.OrdinalIgnoreCase));
                logMessageBuilder.Append(logMessageUninstallFiles.Replace(Environment.NewLine, Environment.NewLine + "\t", StringComparison.OrdinalIgnoreCase));
                Logger.Message(logMessageBuilder.ToString());
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while logging INF files after final selection.");
            }
        }

        /// <summary>
        /// Builds one section: a blank line, the header, then one braced block per file showing its
        /// path, or a single block reading No INF files when the collection is empty. A null
        /// collection throws inside the try and yields an empty string; a null element prints NULL
        /// as its path.
        /// </summary>
        public static string PrepareLogMsgAboutInfFiles(ICollection<IInfFile> infFiles, string headerMsg)
        {
            try
            {
                StringBuilder logMessageBuilder = new StringBuilder();
                logMessageBuilder.AppendLine();
                logMessageBuilder.Append(headerMsg);
                if (infFiles == null)
                {
                    throw new ArgumentNullException(nameof(infFiles));
                }
                if (infFiles.Count == 0)
                {
                    logMessageBuilder.AppendLine();
                    logMessageBuilder.AppendLine("\t{");
                    logMessageBuilder.AppendLine("\t\tNo INF files.");
                    logMessageBuilder.AppendLine("\t}");
                }
                else
                {
                    foreach (IInfFile infFile in infFiles)
                    {
                        logMessageBuilder.AppendLine();
                        logMessageBuilder.AppendLine("\t{");
                        logMessageBuilder.AppendLine("\t\tInfFilePath: " + (infFile?.InfFilePath ?? "NULL"));
                        logMessageBuilder.AppendLine("\t}");
                    }
                }
                return logMessageBuilder.ToString();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while preparing logger message about the specified INF files.");
            }

            return string.Empty;
        }
    }
}
