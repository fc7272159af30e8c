/*
 * Base for version tests: derived classes pass their reference versions in and read them by
 * position from VersionsToCompare.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.Helpers.VersionComparing
{
    public abstract class VersionComparer
    {
        protected VersionComparer(IList<Version> versionsToCompare) => VersionsToCompare = versionsToCompare;

        protected IList<Version> VersionsToCompare { get; }

        public abstract bool IsSatisfied(Version checkedVersion);
    }
}
