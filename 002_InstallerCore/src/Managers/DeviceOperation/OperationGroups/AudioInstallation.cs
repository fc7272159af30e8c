/*
 * Derives from Audio but replaces its condition list, so only the "nodrv" check applies and the
 * installed-driver check is dropped.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class AudioInstallation : Audio
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentDoesNotExist("nodrv"),
        };
    }
}
