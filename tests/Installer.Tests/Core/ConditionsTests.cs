using System;
using System.IO;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Xunit;

namespace Installer.Tests.Core
{
    public class ConditionsTests
    {
        [Fact]
        public void ConditionsReadTheFileSystemTheOperatingSystemAndTheCommandLine()
        {
            var existing = typeof(ConditionsTests).Assembly.Location;
            var missing = Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}");
            Assert.True(FileExistenceCondition.FileExists(existing).IsSatisfied);
            Assert.False(FileExistenceCondition.FileExists(missing).IsSatisfied);
            Assert.False(FileExistenceCondition.FileDoesNotExist(existing).IsSatisfied);

            Assert.Equal(Environment.Is64BitOperatingSystem, OperatingSystemArchitectureCondition.Is64BitSystem().IsSatisfied);
            Assert.Equal(!Environment.Is64BitOperatingSystem, OperatingSystemArchitectureCondition.Is32BitSystem().IsSatisfied);

            var os = Environment.OSVersion.Version;
            var next = new Version(os.Major + 1, 0);
            Assert.True(OperatingSystemVersionCondition.IsSpecificSystem(new Version(os.Major, os.Minor)).IsSatisfied);
            Assert.True(OperatingSystemVersionCondition.SystemVersionAtLeast(new Version(os.Major, os.Minor)).IsSatisfied);
            Assert.False(OperatingSystemVersionCondition.SystemVersionAtLeast(next).IsSatisfied);
            Assert.True(OperatingSystemVersionCondition.SystemVersionBetween(new Version(os.Major, 0), next).IsSatisfied);
            Assert.False(OperatingSystemVersionCondition.SystemVersionBetween(next, new Version(os.Major + 2, 0)).IsSatisfied);

            // The test host is started with switches such as "--port".
            var hostSwitch = Environment.GetCommandLineArgs().Skip(1).First(a => a.StartsWith("--")).Substring(2);
            Assert.True(AppArgumentCondition.ArgumentExists(hostSwitch).IsSatisfied);
            Assert.False(AppArgumentCondition.ArgumentExists("nodrv").IsSatisfied);
            Assert.True(AppArgumentCondition.ArgumentDoesNotExist("nodrv").IsSatisfied);
        }
    }
}
