using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;

namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Wraps an AddReg directive whose values each name an add-registry section in the same INF
    /// file.
    /// </summary>
    public class AddRegDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<AddRegistrySection>? _addRegistrySections;

        public AddRegDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            this._directiveBase = directiveBase;
            this._infFileInfo = infFileInfo;
        }

        /// <summary>
        /// The key is compared ignoring case, as INF keys are, and at least one value is needed.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir?.Key?.Equals(Constants.AddRegDirectiveKey, StringComparison.OrdinalIgnoreCase) == true && dir.Values?.Count > 0;

        /// <summary>
        /// One section per value, in value order. Add-registry lines have no key, so they are read
        /// with every field as a value.
        /// </summary>
        public ICollection<AddRegistrySection> AddRegistrySections =>
            this._addRegistrySections ??= this._directiveBase?.Values?
                .Where(name => !string.IsNullOrEmpty(name))
                .Select(name => new AddRegistrySection(InfFileHelpers.GetInfSectionData(this._infFileInfo, name, false)))
                .ToList() ?? new List<AddRegistrySection>();
    }
}
