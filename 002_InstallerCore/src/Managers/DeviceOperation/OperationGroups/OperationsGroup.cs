/*
 * Base for condition groups: a subclass builds its list in GroupConditions, and Conditions calls
 * that once and caches the result for later reads.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationGroups
{
    public abstract class OperationsGroup
    {
        IList<Condition>? _groupConditions;

        protected abstract IList<Condition> GroupConditions { get; }

        public IList<Condition> Conditions => _groupConditions ??= GroupConditions;
    }
}
