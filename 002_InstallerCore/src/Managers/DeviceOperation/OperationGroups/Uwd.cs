/*
 * Defines a group that applies only when the "UWD" argument is present and "noUWDcleanup" is
 * absent.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public class Uwd : OperationsGroup
    {
        protected override IList<Condition> GroupConditions => new List<Condition>
        {
            AppArgumentCondition.ArgumentExists("UWD"),
            AppArgumentCondition.ArgumentDoesNotExist("noUWDcleanup"),
        };
    }
}
