/*
 * Wraps one parsed INF directive whose value list holds three entries and reads those entries
 * lazily. The first value is the component name. The second is parsed as a number with the shared
 * prefixed base. The third names a section in the same INF file, which is looked up and wrapped as
 * a component install section. Non-null results are cached in fields, so later reads return the
 * stored value. Section lookup failures are logged and give null.
 */
using System;
using System.Linq;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections;
using Installer.Core.Models.InfReader.Sections.DDInstall;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.Directives
{
    public sealed class AddComponentDirective
    {
        private readonly DirectiveBase? _directiveBase;
        private readonly InfFileInfoSet? _infFileInfo;
        private string? _componentName;
        private int? _flags;
        private ComponentInstallSection? _componentInstallSection;

        public AddComponentDirective(DirectiveBase? directiveBase, InfFileInfoSet? infFileInfo)
        {
            this._directiveBase = directiveBase;
            this._infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Matches only directives with the component key and exactly three values, which the reads
        /// at positions 0, 1 and 2 rely on.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir.Key == Constants.AddComponentDirectiveKey && dir.Values?.Count == 3;

        public string? ComponentName => this._componentName ??= this._directiveBase?.Values?.ElementAtOrDefault(0);

        public int? Flags
        {
            get
            {
                // A missing or empty second value leaves the field null, so the read is tried
                // again on every access.
                if (this._flags is null)
                {
                    string? dataString = this._directiveBase?.Values?.ElementAtOrDefault(1);

                    if (string.IsNullOrEmpty(dataString))
                    {
                        this._flags = null;
                        return this._flags;
                    }

                    this._flags = Convert.ToInt32(dataString, Sections.Constants.PrefixedNumberBase);
                }

                return this._flags;
            }
        }

        public ComponentInstallSection? ComponentInstallSection => this._componentInstallSection ??= this.GetComponentInstallSection();

        private ComponentInstallSection? GetComponentInstallSection()
        {
            try
            {
                // ElementAt throws when there are fewer than three values, and the catch below
                // turns that into a logged null.
                string? componentInstallSectionName = this._directiveBase?.Values?.ElementAt(2);

                if (string.IsNullOrEmpty(componentInstallSectionName))
                {
                    return null;
                }

                var sectionBase = InfFileHelpers.GetInfSectionData(this._infFileInfo!, componentInstallSectionName);

                // When no section data comes back, the result still wraps an empty SectionBase
                // instead of being null.
                return new ComponentInstallSection(sectionBase ?? new SectionBase());
            }
            catch (Exception ex)
            {
                // Null name or path values are replaced by ConstantsCommon.NullString so the log
                // message stays complete.
                string componentName = this.ComponentName ?? ConstantsCommon.NullString;
                string infPath = this._infFileInfo?.InfFilePath ?? ConstantsCommon.NullString;

                Logger.Exception(ex, $"Something went wrong while getting component install section. Component name = \"{componentName}\", Inf path = \"{infPath}\".");
            }

            return null;
        }
    }
}
