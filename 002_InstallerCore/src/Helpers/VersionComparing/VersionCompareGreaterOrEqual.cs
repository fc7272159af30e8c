/*
 * Accepts versions equal to or above a single reference version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Helpers.VersionComparing
{
    public class VersionCompareGreaterOrEqual : VersionComparer
    {
        public VersionCompareGreaterOrEqual(Version referenceVersion)
            : base(new List<Version> { referenceVersion })
        {
        }

        private Version ReferenceVersion => VersionsToCompare.First();

        public override bool IsSatisfied(Version checkedVersion)
        {
            if (checkedVersion == null) throw new ArgumentNullException(nameof(checkedVersion));

            // Reference 6.2 accepts 6.2, 6.2.9200 and 10.0, and rejects 6.1.7601.
            return ReferenceVersion <= checkedVersion;
        }

        public override string ToString()
        {
            return $"is greater or equal to {ReferenceVersion}";
        }
    }
}
