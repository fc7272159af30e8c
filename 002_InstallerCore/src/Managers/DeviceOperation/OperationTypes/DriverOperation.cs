/*
 * Abstract base for one installer step. Subclasses supply the UI and logger descriptions and
 * `RunAsync`. The base keeps the step's ordering numbers and executed flag, and decides whether
 * the step may run. It does so by merging the conditions of its `RelatedGroup` with its own
 * conditions and caching the result of checking them all.
 */
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    public abstract class DriverOperation
    {
        #region Fields

        /// <summary>
        /// Stays null until `AllOperationConditionsAreSatisfied` is first read. After that it holds
        /// the cached answer, so later changes to the conditions are not picked up.
        /// </summary>
        private bool? _allOperationConditionsAreSatisfied;

        #endregion

        #region Properties

        /// <summary>It should include substituted arguments properly.</summary>
        public abstract string OperationUiDescription { get; }

        public abstract string OperationLoggerDescription { get; }

        public int ExecutionOrder { get; set; }

        public int UninstallationExecutionOrder { get; set; }

        public bool OperationHasBeenExecuted { get; set; }

        public IList<Condition> OperationOwnConditions { get; } = new List<Condition>();

        public OperationsGroup RelatedGroup { get; set; }

        public bool AllOperationConditionsAreSatisfied
        {
            get
            {
                // Evaluates every condition once and stores the answer. An empty condition list
                // gives true, because `All` holds on no items.
                return _allOperationConditionsAreSatisfied ?? (bool)(_allOperationConditionsAreSatisfied = AllConditionsToSatisfy.All(condition => condition.IsSatisfied));
            }
        }

        public IList<Condition> AllConditionsToSatisfy
        {
            get
            {
                // A new list is built on each read, with group conditions first and own conditions
                // after. Adding to the returned list does not change the operation.
                var list = new List<Condition>();

                list.AddRange(RelatedGroupConditions);
                list.AddRange(OperationOwnConditions);

                return list;
            }
        }

        #endregion

        #region Methods

        protected static string LoggerMessageOnSuccess => "The operation was executed successfully.";

        /// <summary>
        /// With no group attached this yields an empty list, so only the operation's own conditions
        /// count.
        /// </summary>
        private IList<Condition> RelatedGroupConditions
        {
            get
            {
                if (RelatedGroup != null)
                {
                    return RelatedGroup.Conditions;
                }

                return new List<Condition>();
            }
        }

        public abstract Task<IOperationResult> RunAsync();

        #endregion
    }
}
