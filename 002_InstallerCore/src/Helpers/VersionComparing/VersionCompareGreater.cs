/*
 * Accepts only versions strictly above a single reference version; an equal version fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Helpers.VersionComparing
{
    public class VersionCompareGreater : VersionComparer
    {
        public VersionCompareGreater(Version referenceVersion)
            : base(new List<Version> { referenceVersion })
        {
        }

        private Version ReferenceVersion => VersionsToCompare.First();

        public override bool IsSatisfied(Version checkedVersion)
        {
            if (checkedVersion == null) throw new ArgumentNullException(nameof(checkedVersion));

            // Unset parts compare below zero, so with reference 10.0 the version 10.0.0 already
            // passes.
            return ReferenceVersion < checkedVersion;
        }

        public override string ToString()
        {
            return $"is greater than {ReferenceVersion}";
        }
    }
}
