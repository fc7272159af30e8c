/*
 * Checks how ExitCodesManager maps Windows exit codes to MUP exit codes, and that GetExitCode
 * returns the Windows code as it is when no MUP marker file is in the program folder. The mapping
 * is reached through reflection on the private static parser. Renaming that method or changing its
 * parameters therefore breaks ToMup when the test runs, not when it compiles.
 */
using System.IO;
using System.Reflection;
using Installer.Core.Helpers;
using Installer.Core.Managers;
using Installer.Core.Models.Enums;
using Xunit;

namespace Installer.Tests.Core
{
    /// <summary>
    /// Under the test host the "program" is the dotnet host, so the MUP marker would have to be put
    /// into the .NET install folder: the mapping is read through the manager's own parser instead.
    /// </summary>
    public class ExitCodesManagerTests
    {
        /// <summary>
        /// Invoke returns the boxed MupExitCodes as object, and the cast unboxes it; if the name or
        /// binding flags stop matching, GetMethod returns null and the call throws
        /// NullReferenceException.
        /// </summary>
        private static MupExitCodes ToMup(WinExitCodes exitCode) => (MupExitCodes)typeof(ExitCodesManager)
            .GetMethod("ParseWinToMupExitCode", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { exitCode });

        /// <summary>
        /// Several Windows codes share a MUP code: both reboot-required codes give REBOOT_REQUIRED,
        /// and a close by the user counts as SUCCESS. Disk-space, missing-file and signature errors
        /// give DEP_HARD_ERROR, as does the raw value cast from 0x63.
        /// </summary>
        [Theory]
        [InlineData(WinExitCodes.SUCCESS, MupExitCodes.SUCCESS)]
        [InlineData(WinExitCodes.ERROR, MupExitCodes.SYSTEM_ERROR)]
        [InlineData(WinExitCodes.REBOOT_REQUIRED, MupExitCodes.REBOOT_REQUIRED)]
        [InlineData(WinExitCodes.REBOOT_REQUIRED_BEFORE_SETUP, MupExitCodes.REBOOT_REQUIRED)]
        [InlineData(WinExitCodes.REBOOTING_SYSTEM, MupExitCodes.REBOOTING_SYSTEM)]
        [InlineData(WinExitCodes.PLATFORM_UNSUPPORTED, MupExitCodes.PLATFORM_UNSUPPORTED)]
        [InlineData(WinExitCodes.CLOSED_BY_USER, MupExitCodes.SUCCESS)]
        [InlineData(WinExitCodes.ERROR_BAD_COMMAND, MupExitCodes.UNKNOWN_OPTION)]
        [InlineData(WinExitCodes.INSUFFICIENT_DISK_SPACE, MupExitCodes.DEP_HARD_ERROR)]
        [InlineData(WinExitCodes.DRIVER_FILE_NOT_FOUND, MupExitCodes.DEP_HARD_ERROR)]
        [InlineData(WinExitCodes.DRIVER_DIGITAL_SIGNATURE_MISSING, MupExitCodes.DEP_HARD_ERROR)]
        [InlineData(WinExitCodes.EXTRAS_DIGITAL_SIGNATURE_MISSING, MupExitCodes.DEP_HARD_ERROR)]
        [InlineData((WinExitCodes)0x63, MupExitCodes.DEP_HARD_ERROR)]
        public void MapsEachWindowsExitCodeToItsMupCode(WinExitCodes exitCode, MupExitCodes expected)
        {
            Assert.Equal(expected, ToMup(exitCode));
        }

        [Fact]
        public void WithoutTheMarkerBesideTheProgramTheWindowsCodeIsReturned()
        {
            // Guards the test's premise, that no marker file sits in the folder
            // GetInstallerExeLocation returns.
            Assert.False(File.Exists(Path.Combine(GeneralHelpers.GetInstallerExeLocation(), global::Installer.Core.Constants.MupFileName)));

            // The expected value is the enum cast to int, because GetExitCode is compared as a
            // numeric process exit code.
            Assert.Equal((int)WinExitCodes.ERROR, ExitCodesManager.GetExitCode(WinExitCodes.ERROR));
        }
    }
}
