using System.Reflection;
using Installer.Core.Models.Enums;
using Installer.Utilities.SpecialModeSelector;
using Installer.Utilities.SpecialModeSelector.Modes;
using Xunit;

namespace Installer.Tests.App
{
    /// <summary>
    /// GeneralHelpers.ConfigureRunOnceTaskForAutoInstallAsync writes the RunOnce command
    /// <c>"&lt;exe&gt;" /autoinstall="&lt;operation&gt;=&lt;stage&gt;" /overwrite &lt;params&gt;</c>
    /// (writing the registry doesn't run here). After the reboot Windows hands the program that
    /// command's arguments with the quotes taken off; they must bring AutoInstallMode back to the
    /// operation and stage that were written.
    /// </summary>
    [Collection(CommandLineTests.Name)]
    public class AutoInstallRoundTripTests
    {
        /// <summary>
        /// The operations and stages the program writes: a fresh install to start after an
        /// automatic reboot (AutoRebootRequired, the errors page), and the completed stage for the
        /// operation passive mode ran (MainWindowViewModel.CloseWhenCompleteAsync).
        /// </summary>
        public static TheoryData<DeviceOperationType, string, string[]> WrittenValues => new()
        {
            { DeviceOperationType.StartOver, Constants.AutoInstallMode_InstallationStage_StartInstallation, new[] { "/unsigned" } },
            { DeviceOperationType.Update, Constants.AutoInstallMode_InstallationStage_Completed, [] },
            { DeviceOperationType.Uninstallation, Constants.AutoInstallMode_InstallationStage_Completed, [] },
        };

        [Theory]
        [MemberData(nameof(WrittenValues))]
        public void TheWrittenAutoInstallValueIsReadBackAsTheSameOperationAndStage(DeviceOperationType operation, string stage, string[] additionalParams)
        {
            Assert.True(CommandLineTests.Prepare([$"/autoinstall={operation}={stage}", "/overwrite", .. additionalParams]));

            var mode = new SpecialModesSelectionUtility().ModeToBeExecuted;

            Assert.IsType<AutoInstallMode>(mode);
            Assert.Equal(operation, ReadPrivate(mode, "InstallationOperation"));
            Assert.Equal(stage, ReadPrivate(mode, "InstallationStage"));
        }

        /// <summary>
        /// AutoInstallMode keeps the parts it reads private; ExecuteModeAsync goes on to WPF.
        /// </summary>
        private static object ReadPrivate(IMode mode, string property)
            => mode.GetType().GetProperty(property, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
    }
}
