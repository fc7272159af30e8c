/*
 * Wraps a directive whose values are names of sections in the same INF file and turns each named
 * section into an AddPropertySection on demand. The list is rebuilt whenever the cached list is
 * null, empty or holds only nulls. Because of this, an empty result from a failed read is tried
 * again on the next access. Any exception during the build is logged and an empty list is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Property.AddProperty;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.Directives
{
    public class AddPropertyDirective
    {
        private readonly DirectiveBase? _directiveBase;
        private readonly InfFileInfoSet? _infFileInfo;
        /// <summary>
        /// Starts out empty so that the first read of AddPropertySections triggers the build.
        /// </summary>
        private ICollection<AddPropertySection?>? _addPropertySections = new List<AddPropertySection?>();

        public AddPropertyDirective(DirectiveBase? directiveBase, InfFileInfoSet? infFileInfo)
        {
            this._directiveBase = directiveBase;
            this._infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Accepts only an ordinal match on the key and at least one value.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => !string.IsNullOrEmpty(dir.Key) && dir?.Key?.Equals(Constants.AddPropertyDirectiveKey, StringComparison.Ordinal) == true && dir?.Values?.Count > 0;

        public ICollection<AddPropertySection?>? AddPropertySections
        {
            get
            {
                if (this._addPropertySections is null ||
                    this._addPropertySections.Count == 0 ||
                    this._addPropertySections.All(sec => sec is null))
                {
                    this._addPropertySections = this.GetAddPropertySections();
                }

                return this._addPropertySections;
            }
        }

        /// <summary>
        /// Produces one section per value, in value order; for example, values A and B give two
        /// sections read from sections A and B of the same file.
        /// </summary>
        private ICollection<AddPropertySection?> GetAddPropertySections()
        {
            try
            {
                // Get all sections in the same INF file with sectionsNames.
                var sections = this._directiveBase?.Values?.Select(name => InfFileHelpers.GetInfSectionData(this._infFileInfo!, name)).ToList();

                // Convert them to AddpPropertySection.
                var result = sections?.Select(sec => (AddPropertySection?)new AddPropertySection(sec)).Where(sec => sec is not null).ToList();

                if (result is null)
                {
                    result = new List<AddPropertySection?>();
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return new List<AddPropertySection?>();
        }
    }
}
