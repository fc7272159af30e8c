using System;
using System.Linq;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Wraps a DelService directive: ServiceName[,[flags][,[EventLogType][,EventName]]].
    /// </summary>
    public class DelServiceDirective
    {
        private readonly DirectiveBase _directiveBase;

        public DelServiceDirective(DirectiveBase directiveBase)
        {
            this._directiveBase = directiveBase;
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.DelServiceDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;

        public string? ServiceName => this._directiveBase?.Values?.ElementAtOrDefault(0);
    }
}
