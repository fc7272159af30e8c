namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    /// <summary>
    /// Base for operation preconditions. Subclasses implement only the positive check, and negative
    /// conditions invert it.
    /// </summary>
    public abstract class Condition
    {
        /// <summary>
        /// Confirms that the current system state complies with the condition. Condition rules for negative test must be negated.
        /// </summary>
        public bool IsSatisfied
        {
            get
            {
                // The positive check runs again on every read. Values such as file existence can
                // change between reads.
                return IsNegativeTest
                    ? !IsPositiveConditionSatisfied()
                    : IsPositiveConditionSatisfied();
            }
        }

        protected bool IsNegativeTest { get; }

        protected bool IsPositiveTest => !IsNegativeTest;

        protected abstract bool IsPositiveConditionSatisfied();

        protected Condition(bool isNegativeTest)
        {
            IsNegativeTest = isNegativeTest;
        }
    }
}
