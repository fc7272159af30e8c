/*
 * Checks a version against one reference, either exactly or, by default, by major and minor number
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Helpers.VersionComparing
{
    public class VersionCompareEqual : VersionComparer
    {
        /// <summary>
        /// When false, build and revision numbers are ignored.
        /// </summary>
        private readonly bool _checkWholeVersion;

        public VersionCompareEqual(Version referenceVersion, bool checkWholeVersion = false)
            : base(new List<Version> { referenceVersion }) =>
            _checkWholeVersion = checkWholeVersion;

        private Version ReferenceVersion => VersionsToCompare.First();

        public override bool IsSatisfied(Version checkedVersion)
        {
            if (checkedVersion == null) throw new ArgumentNullException(nameof(checkedVersion));

            return _checkWholeVersion ? IsFullyEqual(checkedVersion) : IsApproximatelyEqual(checkedVersion);
        }

        public override string ToString()
        {
            // The text is the same for both comparison modes.
            return $"is equal to {ReferenceVersion}";
        }

        private bool IsFullyEqual(Version checkedVersion)
        {
            // Version equality compares all four parts, and an unset part differs from 0, so 10.0
            // is not equal to 10.0.0.
            return ReferenceVersion == checkedVersion;
        }

        /// <summary>
        /// Reference 10.0.19041 matches 10.0.22000 here, while IsFullyEqual would reject it.
        /// </summary>
        private bool IsApproximatelyEqual(Version checkedVersion)
        {
            return ReferenceVersion.Major == checkedVersion.Major && ReferenceVersion.Minor == checkedVersion.Minor;
        }
    }
}
