using System;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Wraps an AddService directive: ServiceName,[flags],service-install-section[,...].
    /// </summary>
    public class AddServiceDirective
    {
        private readonly DirectiveBase _directiveBase;

        public AddServiceDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            this._directiveBase = directiveBase;
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.AddServiceDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;

        public string? ServiceName => this._directiveBase?.Values?.ElementAtOrDefault(0);
    }
}
