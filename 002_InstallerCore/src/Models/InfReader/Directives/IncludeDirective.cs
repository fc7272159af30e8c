using System;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Stands for an Include directive: the names of other INF files whose sections this one uses.
    /// </summary>
    public class IncludeDirective
    {
        public IncludeDirective(DirectiveBase directiveBase)
        {
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.IncludeDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;
    }
}
