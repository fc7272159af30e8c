/*
 * Assorted helpers: slicing an argument array from a given value, parse checks that only report
 * success, the location of the running executable, timestamp strings, opening a file in Notepad
 * and intersecting several collections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Helpers
{
    public static class GeneralHelpers
    {
        /// <summary>
        /// Returns arr from the first element equal to startVal through the end; ["a","b","c"] with
        /// "b" gives ["b","c"]. When startVal is first or not found, the same array instance is
        /// returned. A null arr or empty startVal gives an empty array.
        /// </summary>
        public static string[] GetSubArray(string[] arr, string startVal)
        {
            try
            {
                if (arr != null && !string.IsNullOrEmpty(startVal))
                {
                    var index = Array.IndexOf(arr, startVal);
                    return index > 0
                        ? arr.Skip(index).Take(arr.Length - index).ToArray()
                        : arr;
                }
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return Array.Empty<string>();
        }

        public static bool TryParseGuidNoOutput(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// NumberStyles.HexNumber takes only hex digits, so "1F" passes while a value with a "0x"
        /// prefix fails.
        /// </summary>
        public static bool TryParseHexNoOutput(this string value)
        {
            return int.TryParse(value, NumberStyles.HexNumber, null, out _);
        }

        public static bool TryParseIntNoOutput(this string value)
        {
            return int.TryParse(value, out _);
        }

        /// <summary>
        /// Strips every "0x" in any case, then parses as a decimal int: "0x10" passes as 10, while
        /// "0x1F" fails because of the letter.
        /// </summary>
        public static bool TryParseFlagNoOutput(this string value)
        {
            return int.TryParse(value?.Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase), out _);
        }

        /// <summary>
        /// Reads the path of the current process's main module. It returns the directory unless
        /// withFileName is set, and null when the path cannot be read.
        /// </summary>
        public static string GetInstallerExeLocation(bool withFileName = false)
        {
            try
            {
                var fullInstallerExePathWithFileName = Process
                    .GetCurrentProcess().MainModule?.FileName;

                if (fullInstallerExePathWithFileName != null)
                    return withFileName
                        ? fullInstallerExePathWithFileName
                        : new FileInfo(fullInstallerExePathWithFileName).DirectoryName;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
            }

            return null;
        }

        public static string GetCurrentDateTime()
        {
            // Invariant culture keeps the '/' and ':' separators the same whatever the user's
            // regional settings are.
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static string GetCurrentTime()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public static void OpenFileInNotepad(string filePath)
        {
            if (!File.Exists(filePath)) throw new ArgumentException("The specified file doesn't exist. Path = " + (filePath ?? string.Empty));

            Process.Start("notepad.exe", filePath);
        }

        /// <summary>
        /// Starts from a set built from the first collection and narrows it by each later one, so
        /// the result has no duplicates. For example, [1,2,2,3], [2,3,4] and [3,2] give {2,3}; null
        /// or empty input gives an empty list.
        /// </summary>
        public static ICollection<T> GetIntersection<T>(List<ICollection<T>> listOfLists)
        {
            return listOfLists == null || listOfLists.Count == 0
                ? new List<T>()
                : listOfLists.Skip(1).Aggregate(new HashSet<T>(listOfLists.First()),
                    (h, e) =>
                    {
                        h.IntersectWith(e);
                        return h;
                    });
        }
    }
}
