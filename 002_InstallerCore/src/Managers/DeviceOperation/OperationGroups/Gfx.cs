/*
 * Defines the graphics group: it applies only when neither "nodrv" nor "nogfxdrv" was passed and a
 * Gfx-type driver is installed.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Gfx : OperationsGroup
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
            AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv"),
            DriverIsInstalledCondition.DriverIsInstalled(DriverIsInstalledCondition.DriverType.Gfx)
        };
    }
}
