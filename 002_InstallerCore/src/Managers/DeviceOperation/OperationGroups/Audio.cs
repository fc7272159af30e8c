/*
 * Defines a device operation group that applies only when the "nodrv" argument is absent and an
 * HdAudio driver is installed.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Audio : OperationsGroup
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
            DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.HdAudio)
        };
    }
}
