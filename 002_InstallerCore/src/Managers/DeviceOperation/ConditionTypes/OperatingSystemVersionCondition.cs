/*
 * A Condition that tests the running operating system's version, read from Environment.OSVersion,
 * against a VersionComparer chosen by one of the static factories. The constructor is private, so
 * only the factories can build one, and each of them passes false for isNegativeTest.
 */
using System;
using Installer.Core.Helpers.VersionComparing;

namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    public class OperatingSystemVersionCondition : Condition
    {
        private readonly VersionComparer _versionComparer;

        private OperatingSystemVersionCondition(VersionComparer versionComparer, bool isNegativeTest = false)
            : base(isNegativeTest) =>
            _versionComparer = versionComparer;

        /// <summary>
        /// Uses the default approximate comparison, so any system with the same major and minor
        /// number matches.
        /// </summary>
        public static OperatingSystemVersionCondition IsSpecificSystem(Version systemVersion) =>
            new OperatingSystemVersionCondition(
                new VersionCompareEqual(systemVersion),
                false);

        public static OperatingSystemVersionCondition SystemVersionAtLeast(Version systemVersion) =>
            new OperatingSystemVersionCondition(
                new VersionCompareGreaterOrEqual(systemVersion));

        public static OperatingSystemVersionCondition SystemVersionBetween(Version minSystem, Version maxSystem) =>
            new OperatingSystemVersionCondition(
                new VersionCompareBetween(minSystem, maxSystem));

        public override string ToString() => $"Operating system version condition: {_versionComparer}";

        /// <summary>
        /// Computes only the positive result; isNegativeTest is passed to the base Condition.
        /// </summary>
        protected override bool IsPositiveConditionSatisfied()
        {
            var currentVersion = GetCurrentSystemVersion();
            return _versionComparer.IsSatisfied(currentVersion);
        }

        private static Version GetCurrentSystemVersion() => Environment.OSVersion.Version;
    }
}
