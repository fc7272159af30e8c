/*
 * Accepts a version inside the closed range from the first to the second reference version, both
 * ends included. When the first is above the second, no version passes.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.Helpers.VersionComparing
{
    public class VersionCompareBetween : VersionComparer
    {
        public VersionCompareBetween(Version referenceVersion1, Version referenceVersion2)
            : base(new List<Version> { referenceVersion1, referenceVersion2 })
        {
        }

        private Version Version1 => VersionsToCompare[0];

        private Version Version2 => VersionsToCompare[1];

        public override bool IsSatisfied(Version checkedVersion)
        {
            if (checkedVersion == null) throw new ArgumentNullException(nameof(checkedVersion));

            // Between 6.1 and 10.0, versions 6.1 and 10.0 pass, but 10.0.1 does not, since it
            // compares above 10.0.
            return Version1 <= checkedVersion && checkedVersion <= Version2;
        }

        public override string ToString()
        {
            return $"is between {Version1} and {Version2}";
        }
    }
}
