/*
 * Resolves a WPF FontFamily from a comma-separated list of font names for the current culture.
 * Entries containing '#' point to fonts bundled under the application's resources/fonts path, and
 * these are tried first. Only if none of them loads are the plain names checked against the fonts
 * installed on the system. Within each pass the first match in list order wins. Null comes back
 * when nothing matches, when the code is null, or when an exception is caught.
 */
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using Logger = Installer.Core.Utilities.Logging.Logger;

namespace Installer.Utilities
{
    public static class FontFamilyReader
    {
        public static System.Windows.Media.FontFamily GetCurrentCultureFontFamily(string cultureFontCode)
        {
            try
            {
                if (cultureFontCode != null)
                {
                    // TrimStart removes the space after each comma, so "A, B" gives "A" and "B";
                    // trailing spaces stay.
                    string[] acceptableFonts = cultureFontCode.Split(',').Select(f => f.TrimStart()).ToArray();
                    // Because of the ??, the installed-font search runs only when no resource font
                    // loaded.
                    var fontFamily = SearchFontFamilyInResources(acceptableFonts) ?? SearchFontFamilyInInstalledSystemFonts(acceptableFonts);
                    return fontFamily;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting font family of the current culture.");
            }

            return null;
        }

        /// <summary>
        /// Copies the installed family names into a list, so the InstalledFontCollection can be
        /// disposed before the names are used.
        /// </summary>
        private static ICollection<string> EnumerateInstalledSystemFonts()
        {
            using (var fonts = new InstalledFontCollection())
            {
                var families = fonts.Families;
                var fontNames = new List<string>();
                foreach (var installedFont in families)
                {
                    fontNames.Add(installedFont.Name);
                }

                return fontNames;
            }
        }

        private static System.Windows.Media.FontFamily SearchFontFamilyInResources(string[] acceptableFonts)
        {
            // For an entry like "Name#Family", only the text before the first '#' is kept and used
            // as the file name.
            var fontsWithFile = acceptableFonts.Where(f => f.Contains('#', StringComparison.InvariantCultureIgnoreCase))
                .Select(f => f.Split('#').FirstOrDefault())
                .Where(f => f != null);
            foreach (string fontWithFile in fontsWithFile)
            {
                var fontFamily = GetFontfamilyFromFile(fontWithFile);
                if (fontFamily != null)
                {
                    return fontFamily;
                }
            }

            return null;
        }

        private static System.Windows.Media.FontFamily SearchFontFamilyInInstalledSystemFonts(string[] acceptableFonts)
        {
            // The installed fonts are listed once per call and compared ignoring case. The
            // returned FontFamily uses the name as written in the culture code.
            var fontsWithoutFile = acceptableFonts.Where(f => !f.Contains('#', StringComparison.InvariantCultureIgnoreCase));
            var systemFonts = EnumerateInstalledSystemFonts();
            foreach (var fontName in fontsWithoutFile)
            {
                if (systemFonts.Any(f => f.Equals(fontName, StringComparison.OrdinalIgnoreCase)))
                {
                    return new System.Windows.Media.FontFamily(fontName);
                }
            }

            return null;
        }

        private static System.Windows.Media.FontFamily GetFontfamilyFromFile(string fileName)
        {
            try
            {
                // Loads families from a pack URI relative to the application. Any failure is
                // swallowed and returns null, so the next candidate can be tried.
                return System.Windows.Media.Fonts.GetFontFamilies(new Uri("pack://application:,,,/"), $"./resources/fonts/{fileName}").FirstOrDefault();
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
