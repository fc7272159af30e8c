/*
 * Test helper that creates a uniquely named folder under the system temp path and writes text
 * files and zip archives into it by relative path, creating parent folders as needed. Dispose
 * removes the folder and then disposes the shared TempFolderManagementUtility instance.
 */
using System;
using System.IO;
using System.IO.Compression;
using Installer.Core.Utilities;

namespace Installer.Tests.Core
{
    /// <summary>
    /// A fresh folder under the system temp path; disposing it deletes it and the installer's own
    /// temp folder (backups, extracted resources).
    /// </summary>
    internal sealed class TempDirectory : IDisposable
    {
        public string Root { get; } = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), $"installer-test-{Guid.NewGuid():N}")).FullName;

        public string File(string name, string content = "")
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Each entry's content is its own name, so it is never empty. Disposing the archive before
        /// returning the path writes the zip completely to disk.
        /// </summary>
        public string Zip(string name, params string[] entries)
        {
            var path = Path.Combine(Root, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
                    writer.Write(entry);
                }
            }

            return path;
        }

        public void Dispose()
        {
            // Deletes the folder recursively; Directory.Delete throws if a file inside is still
            // open.
            Directory.Delete(Root, true);
            TempFolderManagementUtility.Instance.Dispose();
        }
    }
}
