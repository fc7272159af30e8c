/*
 * Small string helpers: dropping blank entries, removing the first occurrence of a substring,
 * cutting text at a separator and reading a regex match's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Installer.Core.Helpers
{
    public static class TextHelpers
    {
        private static readonly byte[] Key = new byte[32];

        private static readonly byte[] Seed = new byte[16];

        public static ICollection<string> RemoveEmptyStrings(ICollection<string> list)
        {
            return list?.Where(s => !string.IsNullOrWhiteSpace(s)).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Removes only the first ordinal occurrence: "abcabc" without "bc" gives "aabc". An empty
        /// removeStr is found at index 0 and removes nothing.
        /// </summary>
        public static string RemoveStringFromString(this string sourceStr, string removeStr)
        {
            if (sourceStr == null || removeStr == null) return null;

            var startIndex = sourceStr?.IndexOf(removeStr, StringComparison.Ordinal) ?? 0;
            return startIndex < 0 ? sourceStr : sourceStr.Remove(startIndex, removeStr.Length);
        }

        /// <summary>
        /// Returns the text before the first stopAt, so "setup.exe /q" gives "setup.exe". When
        /// stopAt is absent or at index 0, the whole text comes back.
        /// </summary>
        public static string GetSubStringUntil(this string text, string stopAt = " ")
        {
            if (string.IsNullOrWhiteSpace(text) || stopAt == null) return null;

            var charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);
            return charLocation > 0 ? text[..charLocation] : text;
        }

        /// <summary>
        /// Returns the start index and the end-exclusive index of the match; matching "bc" in
        /// "abcd" gives [1, 3].
        /// </summary>
        public static IList<int> GetTextPositionsAroundMatch(Match match)
        {
            // Invalid match - return empty list.
            if (match == null || !match.Success) return new List<int>();

            return new List<int>
            {
                match.Index,
                match.Index + match.Length
            };
        }
    }
}
