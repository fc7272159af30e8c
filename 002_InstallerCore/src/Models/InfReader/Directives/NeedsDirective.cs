using System;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Stands for a Needs directive: the names of sections, in the included INF files, that this
    /// section runs as well.
    /// </summary>
    public class NeedsDirective
    {
        public NeedsDirective(DirectiveBase directiveBase)
        {
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.NeedsDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;
    }
}
