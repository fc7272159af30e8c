/*
 * Keeps the two argument checks from Gfx but omits the installed-driver condition, because this
 * override replaces the inherited list rather than extending it.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class GfxInstallation : Gfx
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
            AppArgumentCondition.ArgumentDoesNotExist("nogfxdrv"),
        };
    }
}
