/*
 * Checks that the condition factories read the live environment: the test assembly's own file, the
 * running system's architecture and version, and the process command line.
 */
using System;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Xunit;

namespace Installer.Tests.Core
{
    public class ConditionsTests
    {
        [Fact]
        public void FileConditionReadsTheFileSystem()
        {
            // The test assembly's location is a file that exists whenever this test runs.
            Assert.True(FileExistenceCondition.FileExists(typeof(ConditionsTests).Assembly.Location).IsSatisfied);
        }

        [Fact]
        public void OperatingSystemConditionsReadTheRunningSystem()
        {
            Assert.Equal(Environment.Is64BitOperatingSystem, OperatingSystemArchitectureCondition.Is64BitSystem().IsSatisfied);

            var os = Environment.OSVersion.Version;
            // One major version above the running system, e.g. 10.0.19045 gives 11.0, so "at least
            // next" fails while the range from 10.0 to 11.0 holds.
            var next = new Version(os.Major + 1, 0);
            Assert.True(OperatingSystemVersionCondition.IsSpecificSystem(new Version(os.Major, os.Minor)).IsSatisfied);
            Assert.False(OperatingSystemVersionCondition.SystemVersionAtLeast(next).IsSatisfied);
            Assert.True(OperatingSystemVersionCondition.SystemVersionBetween(new Version(os.Major, 0), next).IsSatisfied);
        }

        [Fact]
        public void ArgumentConditionReadsTheCommandLine()
        {
            Assert.True(AppArgumentCondition.ArgumentDoesNotExist("nodrv").IsSatisfied);
        }
    }
}
