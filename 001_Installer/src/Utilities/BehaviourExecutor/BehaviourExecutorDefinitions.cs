/*
 * Maps each supported device operation type to a factory that builds the matching graphics or
 * audio behaviour executor from the device collection and a cancellation token.
 * BehaviourExecutionDirector picks one of the two maps by the devices' INF kind, checks that the
 * operation type is a key, and invokes the factory once, so each director gets a new executor.
 * Both maps hold the same four keys: Repair, StartOver, Uninstallation and Update.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.AudioExecutor;
using Installer.Utilities.BehaviourExecutor.BehaviourExecutor.GraphicsExecutor;

namespace Installer.Utilities.BehaviourExecutor
{
    public static class BehaviourExecutorDefinitions
    {
        /// <summary>
        /// An operation type missing here makes the director throw NotSupportedException for
        /// display devices.
        /// </summary>
        public static readonly IDictionary<DeviceOperationType, Func<ICollection<DeviceDataBundle>, CancellationToken, BehaviourExecutor.IBehaviourExecutor>> GraphicsDriversBehaviourDefinitions =
            new Dictionary<DeviceOperationType, Func<ICollection<DeviceDataBundle>, CancellationToken, BehaviourExecutor.IBehaviourExecutor>>
            {
                {
                    DeviceOperationType.Repair, (opDev, canToken) => new GraphicsRepair(opDev, canToken)
                },
                {
                    DeviceOperationType.StartOver, (opDev, canToken) => new GraphicsStartOver(opDev, canToken) 
                },
                {
                    DeviceOperationType.Uninstallation, (opDev, canToken) => new GraphicsUninstall(opDev, canToken)
                },
                {
                    DeviceOperationType.Update, (opDev, canToken) => new GraphicsUpdate(opDev, canToken)
                }
            };

        /// <summary>
        /// Kept key for key with the graphics map; a missing key fails only for media devices.
        /// </summary>
        public static readonly IDictionary<DeviceOperationType, Func<ICollection<DeviceDataBundle>, CancellationToken, BehaviourExecutor.IBehaviourExecutor>> AudioDriversBehaviourDefinitions =
            new Dictionary<DeviceOperationType, Func<ICollection<DeviceDataBundle>, CancellationToken, BehaviourExecutor.IBehaviourExecutor>>
            {
                {
                    DeviceOperationType.Repair, (opDev, canToken) => new AudioRepair(opDev, canToken)
                },
                {
                    DeviceOperationType.StartOver, (opDev, canToken) => new AudioStartOver(opDev, canToken)
                },
                {
                    DeviceOperationType.Uninstallation, (opDev, canToken) => new AudioUninstall(opDev, canToken)
                },
                {
                    DeviceOperationType.Update, (opDev, canToken) => new AudioUpdate(opDev, canToken)
                }
            };
    }
}
