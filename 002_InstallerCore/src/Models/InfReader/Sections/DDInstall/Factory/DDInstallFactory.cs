/*
 * Builds typed DDInstall section objects for one INF file. CreateDDInstallSection first checks
 * that the name is non-empty and exists. It then classifies the name as Main or as the enum value
 * the name ends with, otherwise Unknown, and picks a constructor from the map, falling back to
 * DDInstallGeneralSection. CreateAllDDInstallSections creates the named section, then probes
 * "<name>.<Type>" for each enum value other than Unknown and Main and adds each one that exists.
 * Both public methods throw when the name is null, empty or not present in the INF.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfReader.Sections.DDInstall.Factory
{
    public class DDInstallFactory : IDdInstallFactory
    {
        private readonly InfFileInfoSet _infFileInfo;

        /// <summary>
        /// Every enum value in declaration order. This order sets both the probe order of suffixed
        /// sections and which suffix wins when a name is classified.
        /// </summary>
        private readonly
            ICollection<DDInstallSectionType> _ddInstallSectionTypes =
                typeof(DDInstallSectionType)
                    .GetEnumValues()
                    .Cast<DDInstallSectionType>()
                    .ToList();

        /// <summary>
        /// Used for any resolved type with no entry in the map below, including Unknown.
        /// </summary>
        private static readonly Func<InfFileInfoSet, string,
                IDdInstallSection> DefaultDdInstallSectionCreationFunc =
            (infInfo, secName) => new DDInstallGeneralSection(infInfo,
                secName);

        /// <summary>
        /// Only Components, HW, Main and Services have their own section classes; every other type
        /// gets the default above.
        /// </summary>
        private static readonly Dictionary<DDInstallSectionType,
                Func<InfFileInfoSet, string, IDdInstallSection>>
            DdInstallSectionCreationDefinitions =
                new
                    Dictionary<DDInstallSectionType,
                        Func<InfFileInfoSet, string, IDdInstallSection>>
                    {
                        [DDInstallSectionType.Components] = (infInfo,
                            secName) =>
                            new DDInstallComponentsSection(infInfo,
                                secName),

                        [DDInstallSectionType.HW] = (infInfo, secName) =>
                            new DDInstallHwSection(infInfo, secName),

                        [DDInstallSectionType.Main] = (infInfo, secName) =>
                            new DDInstallSection(infInfo, secName),

                        [DDInstallSectionType.Services] = (infInfo,
                            secName) =>
                            new DDInstallServicesSection(infInfo, secName),
                    };

        public DDInstallFactory(InfFileInfoSet infFileInfo)
        {
            _infFileInfo = infFileInfo;
        }

        #region Interface implementation

        public IDdInstallSection CreateDDInstallSection(string sectionName)
        {
            VerifyPossibilityOfSectionCreation(sectionName);

            var ddInstallSectionType =
                GetDdInstallSectionType(sectionName);

            return !DdInstallSectionCreationDefinitions
                       .ContainsKey(ddInstallSectionType)
                ? DefaultDdInstallSectionCreationFunc(_infFileInfo,
                    sectionName)
                : DdInstallSectionCreationDefinitions[ddInstallSectionType](_infFileInfo,
                    sectionName);
        }

        public ICollection<IDdInstallSection> CreateAllDDInstallSections(string
                mainSectionName)
        {
            VerifyPossibilityOfSectionCreation(mainSectionName);

            var ddInstallCollection = new List<IDdInstallSection>();

            // The main name is classified like any other. A name such as "Foo.HW" passed here
            // becomes an HW section, and the probes then look for "Foo.HW.Components" and so on.
            var mainDdInstall =
                CreateDDInstallSection(mainSectionName);

            ddInstallCollection.Add(mainDdInstall);

            // Example: main "Foo" with sections "Foo.HW" and "Foo.Services" present yields Foo
            // (Main), then Foo.HW and Foo.Services in enum order, while missing suffixes are
            // skipped.
            foreach (var ddInstallType in _ddInstallSectionTypes)
            {
                var currDdInstall =
                    TryCreateDdInstallSectionForSingleSectionType(mainSectionName,
                        ddInstallType);

                if (currDdInstall is not null)
                {
                    ddInstallCollection.Add(currDdInstall);
                }
            }

            return ddInstallCollection;
        }

        #endregion

        #region Private methods

        private static void LogSectionDoesNotExist(string sectionName)
        {
            var ms = $"Section name = \"{sectionName ?? "NULL"}\"";

            Logger.Error(
                $"The specified section name does not exist. {ms}.");
        }

        private static void LogSectionIsNullOrEmpty(string sectionName)
        {
            var ms = $"Section name = \"{sectionName ?? "NULL"}\"";

            Logger.Error(
                $"The specified {nameof(sectionName)} is NULL or empty. {ms}.");
        }

        private IDdInstallSection TryCreateDdInstallSectionForSingleSectionType
            (string mainSectionName,
                DDInstallSectionType sectionType)
        {
            // Unknown and Main are not suffixes; the main section is already in the result.
            if (sectionType is DDInstallSectionType.Unknown or
                DDInstallSectionType.Main)
            {
                return null;
            }

            var sectionPostfix = sectionType.ToString();
            // Joins with a dot, so "Foo" and HW give "Foo.HW".
            var sectionName =
                string.Join(".", new[]
                {
                    mainSectionName,
                    sectionPostfix
                });

            // Existence is checked here so that a missing suffixed section gives null instead of
            // the exception from VerifyPossibilityOfSectionCreation.
            return !IsSectionExist(sectionName)
                ? null
                : CreateDDInstallSection(sectionName);
        }

        private void VerifyPossibilityOfSectionCreation(string sectionName)
        {
            // Logs first, then throws ArgumentException for a null or empty name.
            if (string.IsNullOrEmpty(sectionName))
            {
                LogSectionIsNullOrEmpty(sectionName);

                throw new ArgumentException(
                    "The specified section name is null or empty.");
            }

            // Logs first, then throws InvalidOperationException when the INF has no section by
            // that name.
            if (!IsSectionExist(sectionName))
            {
                LogSectionDoesNotExist(sectionName);

                throw new InvalidOperationException(
                    $"The specified section does not exist. Section name = \"{sectionName}\".");
            }
        }

        private DDInstallSectionType GetDdInstallSectionType(string
            sectionName)
        {
            try
            {
                // Main is tested before the suffix loop, so "Foo.NTamd64" (a dot but no known
                // suffix) is Main. The suffix test has no dot check, so "Foo.XHW" is classified as
                // HW.
                if (IsMainDdInstallSection(sectionName))
                {
                    return DDInstallSectionType.Main;
                }

                foreach (var sectionType in _ddInstallSectionTypes)
                {
                    var sectionTypeValue = sectionType.ToString();

                    if (sectionName.EndsWith(sectionTypeValue,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        return sectionType;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while classifying is logged and the name falls through to Unknown.
                Logger.Exception(e);
            }

            return DDInstallSectionType.Unknown;
        }

        /// <summary>
        /// Main means the section exists and either has no dot or ends with no enum name: "Foo" and
        /// "Foo.NTamd64" qualify, "Foo.Services" does not.
        /// </summary>
        private bool IsMainDdInstallSection(string sectionName) =>
            IsSectionExist(sectionName) &&
            (!sectionName.Contains('.',
                 StringComparison.OrdinalIgnoreCase) ||
             !_ddInstallSectionTypes.Any(type =>
                 sectionName.EndsWith(type.ToString(),
                     StringComparison.OrdinalIgnoreCase)));

        /// <summary>
        /// Only a result that is true counts as existing.
        /// </summary>
        private bool IsSectionExist(string sectionName) =>
            InfFileHelpers.IsSectionExist(_infFileInfo.InfHandle,
                sectionName) is true;

        #endregion
    }
}
