using System;
using System.IO;
using System.Linq;
using Installer.Core.Models.InfReader.Directives;

namespace Installer.Core.Models.InfReader.Sections.DestinationDirs
{
    /// <summary>
    /// One line of the DestinationDirs section: file-list-section = dirid[,subdir]. The dirid is
    /// resolved to the folder it stands for on this system.
    /// </summary>
    public class DestinationDirsEntry
    {
        /// <summary>
        /// Dirids at or above this value are 16384 plus a CSIDL shell folder number, the same
        /// numbers <see cref="Environment.SpecialFolder"/> uses.
        /// </summary>
        private const int ShellFolderDirIdBase = 16384;

        private readonly DirectiveBase _directive;
        private readonly string? _infFolderPath;

        /// <param name="directive">The DestinationDirs line.</param>
        /// <param name="infFolderPath">Folder of the INF file, for the dirids that point at it.</param>
        public DestinationDirsEntry(DirectiveBase directive, string? infFolderPath)
        {
            _directive = directive ?? throw new ArgumentNullException(nameof(directive));
            _infFolderPath = infFolderPath;
        }

        public string FileListName => _directive.Key;

        /// <summary>
        /// Null when the dirid is missing or not one this reader knows.
        /// </summary>
        public DirectoryInfo? Directory
        {
            get
            {
                string? dirId = _directive.Values.ElementAtOrDefault(0)?.Trim();
                string subDir = _directive.Values.ElementAtOrDefault(1)?.Trim().Trim('"') ?? string.Empty;
                string? folder = GetDirIdFolder(dirId, _infFolderPath);

                // Dirid -1 means the subdir is an absolute path.
                if (dirId == "-1")
                {
                    folder = subDir;
                    subDir = string.Empty;
                }

                return string.IsNullOrEmpty(folder) ? null : new DirectoryInfo(Path.Combine(folder, subDir));
            }
        }

        /// <summary>
        /// The folder a dirid stands for, or null for an unknown one.
        /// </summary>
        private static string? GetDirIdFolder(string? dirId, string? infFolderPath)
        {
            if (!int.TryParse(dirId, out int id))
            {
                return null;
            }

            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);

            switch (id)
            {
                case 1: // Directory the INF was installed from.
                case 13: // Driver store folder of the driver package, where the INF itself is.
                    return infFolderPath;
                case 10:
                case 25:
                    return windows;
                case 11:
                    return system;
                case 12:
                    return Path.Combine(system, "drivers");
                case 17:
                    return Path.Combine(windows, "INF");
                case 18:
                    return Path.Combine(windows, "Help");
                case 20:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                case 21:
                    return Path.Combine(system, "viewers");
                case 23:
                    return Path.Combine(system, "spool", "drivers", "color");
                case 24:
                case 30:
                case 54:
                    return Path.GetPathRoot(windows);
                case 50:
                    return Path.Combine(windows, "System");
                case 51:
                    return Path.Combine(system, "spool");
                case 52:
                    return Path.Combine(system, "spool", "drivers");
                case 53:
                    return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                case 55:
                    return Path.Combine(system, "spool", "prtprocs");
            }

            return id >= ShellFolderDirIdBase && Enum.IsDefined(typeof(Environment.SpecialFolder), id - ShellFolderDirIdBase)
                ? Environment.GetFolderPath((Environment.SpecialFolder)(id - ShellFolderDirIdBase))
                : null;
        }
    }
}
