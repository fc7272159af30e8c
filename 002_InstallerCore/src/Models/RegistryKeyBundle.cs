/*
 * Pairs an AddRegistry entry with the DD install section type it belongs to, and throws
 * ArgumentNullException if the entry is null.
 */
using System;

using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;

namespace Installer.Core.Models {
    public class RegistryKeyBundle {
        public RegistryKeyBundle(AddRegistryEntry registryEntry, DDInstallSectionType ddInstallSectionType) {
            RegistryEntry = registryEntry ?? throw new ArgumentNullException(nameof(registryEntry));
            DdInstallSectionType = ddInstallSectionType;
        }

        public DDInstallSectionType DdInstallSectionType { get; }

        public AddRegistryEntry RegistryEntry { get; }
    }
}
