using System.Reflection;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators;
using Xunit;

namespace Installer.Tests.App
{
    public class PlatformPreparationTests
    {
        /// <summary>
        /// The legacy 4ID to DCH 2ID rule is about display devices only: an audio device with its
        /// driver in use doesn't stop the installation.
        /// </summary>
        [Fact]
        public async Task TheLegacy4IdRuleLetsAnAudioDeviceWithItsDriverInUsePass()
        {
            var audio = new DeviceDataBundle(new MediaInfFile(null), DispatchProxy.Create<IDevice, BehaviourExecutionDirectorTests.UnreadDevice>(), new MediaInfFile(null));

            Assert.True(await new DriverLegacy4IdToDch2IdValidator(new[] { audio }).IsPlatformPreparedAsync());
        }
    }
}
