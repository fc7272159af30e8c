using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry
{
    /// <summary>
    /// An add-registry section named by an AddReg directive; each line is one registry entry.
    /// </summary>
    public class AddRegistrySection
    {
        public AddRegistrySection(SectionBase sectionBase)
        {
            AddRegistryEntries = sectionBase?.Directives?.Select(dir => new AddRegistryEntry(dir)).ToList() ?? new List<AddRegistryEntry>();
        }

        public ICollection<AddRegistryEntry> AddRegistryEntries { get; }
    }
}
