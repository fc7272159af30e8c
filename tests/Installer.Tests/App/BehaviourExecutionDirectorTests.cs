using System;
using System.Reflection;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Utilities.BehaviourExecutor;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor;
using Xunit;

namespace Installer.Tests.App
{
    public class BehaviourExecutionDirectorTests
    {
        /// <summary>
        /// The director chooses by the kind of the devices' INF files alone and never reads the
        /// device; reading one fails the test.
        /// </summary>
        public class UnreadDevice : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod?.Name);
        }

        /// <summary>
        /// The window (ProgressBarViewModel) and silent install pass the devices whose installer
        /// INF matches; silent uninstall passes the devices whose driver in use is of that kind.
        /// </summary>
        [Theory]
        [InlineData(DeviceOperationType.Update, false, false, typeof(GraphicsUpdate))]
        [InlineData(DeviceOperationType.Uninstallation, false, true, typeof(GraphicsUninstall))]
        [InlineData(DeviceOperationType.Update, true, false, typeof(AudioUpdate))]
        public void EachOperationGetsTheGraphicsOrAudioBehaviourOfItsDevices(DeviceOperationType operation, bool audio, bool driverInUse, Type behaviour)
        {
            IInfFile inf = audio ? new MediaInfFile(null) : new DisplayInfFile(null);
            var device = new DeviceDataBundle(driverInUse ? inf : null, DispatchProxy.Create<IDevice, UnreadDevice>(), driverInUse ? null : inf);

            using var director = BehaviourExecutionDirector.CreateInstance(new[] { device }, operation);

            Assert.IsType(behaviour, director.BehaviourExecutor);
        }
    }
}
