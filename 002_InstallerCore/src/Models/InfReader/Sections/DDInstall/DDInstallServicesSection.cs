/*
 * Exposes the AddService, DelService, Include and Needs directives of a DDInstall section as typed
 * lists. Each list is built on first read by filtering the section's directives with the directive
 * type's Condition and wrapping the matches, keeping their order in the section. A missing
 * SectionBase or directive list gives a new empty list. Since a null or empty list means "not read
 * yet", a section without a given directive kind is rescanned on every read of that property.
 */
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    public class DDInstallServicesSection : DDInstallSectionBase
    {
        #region Private data

        /// <summary>
        /// All four lists start empty, which each property below treats as "not built yet".
        /// </summary>
        private ICollection<AddServiceDirective> _addServiceDirectives =
            new List<AddServiceDirective>();

        private ICollection<DelServiceDirective> _delServiceDirectives =
            new List<DelServiceDirective>();

        private ICollection<IncludeDirective> _includeDirectives =
            new List<IncludeDirective>();

        private ICollection<NeedsDirective> _needsDirectives =
            new List<NeedsDirective>();

        #endregion

        /// <summary>
        /// Name and info-set checks are done by the base constructor, which rejects nulls.
        /// </summary>
        public DDInstallServicesSection(InfFileInfoSet infFileInfo,
            string sectionName) :
            base(infFileInfo, sectionName)
        {
        }

        #region Properties

        public ICollection<AddServiceDirective> AddServices
        {
            get
            {
                // AddService directives are the only ones here that also receive the INF info set.
                return _addServiceDirectives is null ||
                       _addServiceDirectives.Count == 0
                    ? (_addServiceDirectives =
                        SectionBase?.Directives?
                            .Where(dir =>
                                AddServiceDirective.Condition(dir))
                            .Select(dir =>
                                new AddServiceDirective(dir,
                                    InfFileInfo))
                            .Where(dir => dir is not null)
                            .ToList() ??
                        new List<AddServiceDirective>())
                    : _addServiceDirectives;
            }
        }

        public ICollection<DelServiceDirective> DelServices
        {
            get
            {
                // Same lazy pattern as AddServices, written as an if-block: rebuild while the list
                // is null or empty, otherwise return the cached list.
                if (_delServiceDirectives is null ||
                    _delServiceDirectives.Count == 0)
                {
                    _delServiceDirectives =
                        SectionBase?.Directives?
                            .Where(dir =>
                                DelServiceDirective.Condition(dir))
                            .Select(dir =>
                                new DelServiceDirective(dir))
                            .Where(dir => dir is not null)
                            .ToList() ??
                        new List<DelServiceDirective>();
                }

                return _delServiceDirectives;
            }
        }

        public ICollection<IncludeDirective> Include
        {
            get
            {
                // Include directives are rebuilt on each read until at least one is found.
                return _includeDirectives is null ||
                       _includeDirectives.Count == 0
                    ? (_includeDirectives =
                        SectionBase?.Directives?
                            .Where(dir =>
                                IncludeDirective.Condition(dir))
                            .Select(dir =>
                                new IncludeDirective(dir))
                            .Where(dir => dir is not null)
                            .ToList() ??
                        new List<IncludeDirective>())
                    : _includeDirectives;
            }
        }

        public ICollection<NeedsDirective> Needs
        {
            get
            {
                // Needs directives follow the same rule: filtered by NeedsDirective.Condition and
                // cached only once the list is non-empty.
                return _needsDirectives is null ||
                       _needsDirectives.Count == 0
                    ? (_needsDirectives =
                        SectionBase?.Directives?
                            .Where(dir =>
                                NeedsDirective.Condition(dir))
                            .Select(dir =>
                                new NeedsDirective(dir))
                            .Where(dir => dir is not null)
                            .ToList() ??
                        new List<NeedsDirective>())
                    : _needsDirectives;
            }
        }

        #endregion
    }
}
