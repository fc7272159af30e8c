using System;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Stands for an AddService directive: ServiceName,[flags],service-install-section[,...].
    /// </summary>
    public class AddServiceDirective
    {
        public AddServiceDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.AddServiceDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;
    }
}
