/*
 * Defines the HDMI group, which requires that the "nodrv" argument is absent and that a driver of
 * type Hdmi is installed.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Hdmi : OperationsGroup
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
            DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.Hdmi),
        };
    }
}
