/*
 * Base for one DDInstall section of an INF file. It holds the requested name, loads the section's
 * data on first use, and works out the section's kind from its name.
 */
using System;
using System.Linq;

using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.Sections.DDInstall
{
    public class DDInstallSectionBase : IDdInstallSection
    {
        #region Private data

        private readonly string _sectionName;

        private SectionBase? _sectionBase;

        /// <summary>
        /// Unknown also marks "not resolved yet", so a section that resolves to Unknown is examined
        /// again on every read.
        /// </summary>
        private DDInstallSectionType _ddInstallSectionType = DDInstallSectionType.Unknown;

        #endregion

        /// <summary>
        /// Both arguments are required; a null for either throws ArgumentNullException.
        /// </summary>
        protected DDInstallSectionBase(InfFileInfoSet infFileInfo,
            string sectionName)
        {
            InfFileInfo = infFileInfo ??
                          throw new ArgumentNullException(nameof(infFileInfo));

            _sectionName = sectionName ??
                           throw new ArgumentNullException(nameof(sectionName));
        }

        #region Interface implementation

        public virtual string? SectionName => SectionBase?.SectionName;

        public virtual DDInstallSectionType DDInstallSectionType
        {
            get
            {
                if (_ddInstallSectionType == DDInstallSectionType.Unknown)
                {
                    try
                    {
                        // Setting Main does not end the check. The loop below may still overwrite
                        // it when SectionName ends with an enum name, for example "Foo.Services"
                        // becomes Services. If nothing matches, Main stays.
                        if (IsMainDdInstallSection(_sectionName))
                        {
                            _ddInstallSectionType = DDInstallSectionType.Main;
                        }

                        foreach (var sectionType in typeof(DDInstallSectionType)
                            .GetEnumValues()
                            .Cast<DDInstallSectionType>())
                        {
                            var sectionTypeValue = sectionType.ToString();

                            // This loop tests the name from the loaded section data, while the
                            // Main test uses the requested name. If the data failed to load,
                            // SectionName is null and no suffix matches.
                            if (SectionName?.EndsWith(sectionTypeValue,
                                    StringComparison.OrdinalIgnoreCase) ?? false)
                            {
                                // The assignment caches the kind and returns it in one step.
                                return _ddInstallSectionType = sectionType;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        var secName = SectionName ?? "NULL";
                        var infPath = InfFileInfo?.InfFilePath ?? "NULL";

                        Logger.Exception(e,
                            $"Something went wrong while getting " +
                            $"DDInstallSection type. Section name = \"{secName}\", Inf path = \"{infPath}\".");
                    }
                }

                return _ddInstallSectionType;
            }
        }

        public virtual InfFileInfoSet InfFileInfo { get; }

        /// <summary>
        /// ??= caches only a non-null result, so a section that could not be read is looked up
        /// again on the next access.
        /// </summary>
        public virtual SectionBase? SectionBase =>
            _sectionBase ??= InfFileHelpers.GetInfSectionData(InfFileInfo,
                _sectionName, true);

        #endregion

        #region Private methods

        /// <summary>
        /// A main section exists and has no dot in its name: "Foo_Install" qualifies,
        /// "Foo_Install.HW" does not.
        /// </summary>
        private bool IsMainDdInstallSection(string sectionName) =>
            IsSectionExist(sectionName) &&
            !sectionName.Contains('.',
                StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only a result that is true counts as existing.
        /// </summary>
        private bool IsSectionExist(string sectionName) =>
            InfFileHelpers.IsSectionExist(InfFileInfo.InfHandle,
                sectionName) is true;

        #endregion
    }
}
