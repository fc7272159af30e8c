/*
 * Orders INF files by driver date and then by version, so a positive result means the first file
 * is newer. When either date is missing, dates are ignored and only versions are compared. A null
 * file or null version makes the null side count as the older one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.InfFiles
{
    public class InfVersionComparer : IComparer<IInfFile>
    {
        public int Compare([AllowNull] IInfFile x, [AllowNull] IInfFile y)
        {
            // When both are null, x is checked first, so the result is -1.
            if (x is null || y is null)
            {
                Logger.Error("Cannot compare INF files. Some INF file is NULL.");
                if (x is null)
                {
                    Logger.Error("Reporting current INF as older.");
                    return -1;
                }
                else
                {
                    Logger.Error("Reporting new INF as older.");
                    return 1;
                }
            }

            var dateX = x.VersionSection?.DriverVer?.VersionDate;
            var dateY = y.VersionSection?.DriverVer?.VersionDate;

            var verX = x.Version;
            var verY = y.Version;

            // One missing date is enough to skip the date comparison, even if the other file has
            // one.
            if (!dateX.HasValue ||
                !dateY.HasValue)
            {
                return CompareVersion(verX, verY);
            }

            var dateCompare = dateX.Value.CompareTo(dateY.Value);
            if (dateCompare != 0)
            {
                return dateCompare;
            }

            // Same dates fall through to versions; for example, 1.2 against 1.10 compares minor 2
            // with 10 and gives a negative result.
            return CompareVersion(verX, verY);
        }

        /// <summary>
        /// Follows the same null rule as Compare: if both versions are null the result is -1,
        /// otherwise Version.CompareTo decides component by component.
        /// </summary>
        private static int CompareVersion(Version? verX, Version? verY)
        {
            if (verX is null ||
                verY is null)
            {
                Logger.Error("Cannot compare INF files. Date and Version is NULL.");
                if (verX is null)
                {
                    Logger.Error("Reporting current INF as older.");
                    return -1;
                }
                else
                {
                    Logger.Error("Reporting new INF as older.");
                    return 1;
                }
            }

            return verX.CompareTo(verY);
        }
    }
}
