using System;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Stands for a DelService directive: ServiceName[,[flags][,[EventLogType][,EventName]]].
    /// </summary>
    public class DelServiceDirective
    {
        public DelServiceDirective(DirectiveBase directiveBase)
        {
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.DelServiceDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;
    }
}
