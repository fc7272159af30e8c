/*
 * Gathers the AddReg entries that an INF applies to one device. It finds the Models entry matching
 * the device and platform, builds the main DDInstall section of that name, and builds the
 * "<name>.HW" section when the INF defines one. It then flattens the AddReg directives of both
 * sections into `RegistryKeyBundle` items tagged Main or HW. The results build up in a list field,
 * and that same list is returned.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.DDInstall;
using Installer.Core.Models.InfReader.Sections.DDInstall.Factory;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using AddRegistryDirective = Installer.Core.Models.InfReader.Directives.AddRegDirective;
using AddRegistryEntry = Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry.AddRegistryEntry;
using CompatibilityValidationManager = Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.CompatibilityValidationManager;

namespace Installer.Core.Managers.RegistryEditorOperation
{
    public class InfFileRegistryKeyReader
    {
        #region Fields

        private readonly DriverDataBundle _driverDataBundle;
        private readonly List<RegistryKeyBundle> _readRegistryKeyBundles = new List<RegistryKeyBundle>();

        #endregion

        /// <summary>
        /// Throws `ArgumentNullException` for a null bundle. After construction, every failure
        /// inside the class is logged instead of thrown.
        /// </summary>
        public InfFileRegistryKeyReader(DriverDataBundle driverDataBundle) =>
            _driverDataBundle = driverDataBundle ?? throw new ArgumentNullException(nameof(driverDataBundle));

        public IEnumerable<RegistryKeyBundle> ReadAddRegistryKeysForDevice()
        {
            try
            {
                // The field is reused between calls. Clearing it stops earlier entries from piling
                // up, and it also empties any list returned by a previous call, since that is the
                // same instance.
                _readRegistryKeyBundles.Clear();
                // When no Models entry matches, this is an empty string, and it is still passed to
                // the section factory below.
                string mainDdInstallSectionName = GetMatchingModelsSectionNameForDevice(_driverDataBundle);

                // Add AddReg entries from main DDInstall section
                DDInstallSection mainDdInstallSection = GetMainDdInstallSection(mainDdInstallSectionName);
                // Main entries are added before hardware entries, so in the result every Main
                // bundle comes before any HW bundle.
                AddMainDdInstallSectionRegistryEntries(mainDdInstallSection);

                // Add AddReg entries from hardware DDInstall section, where the INF has one
                DDInstallHwSection hwDdInstallSection = GetHardwareDdInstallSection(mainDdInstallSectionName);
                if (hwDdInstallSection != null)
                {
                    AddHardwareDdInstallSectionRegistryEntries(hwDdInstallSection);
                }

                // If a section cannot be built, the whole read fails and an empty list is
                // returned, even when the main section succeeded.
                return _readRegistryKeyBundles;
            }
            catch (Exception ex)
            {
                // A null path or device name is logged as the text "NULL" so the message can still
                // be built.
                string infPath = _driverDataBundle.InfFile.InfFilePath ?? "NULL";
                string deviceName = _driverDataBundle.Device.DisplayName ?? "NULL";

                Logger.Exception(ex, "Something went wrong while reading AddRegistry keys for device. Device Name = " +
                                        $"\"{deviceName}\". InfFilePath = \"{infPath}\".");
            }

            return new List<RegistryKeyBundle>();
        }

        #region Helpers

        /// <summary>
        /// Returns the install section name of the matching Models entry, or an empty string when
        /// there is no match.
        /// </summary>
        private static string GetMatchingModelsSectionNameForDevice(DriverDataBundle driverDataBundle)
        {
            /* Models section may contain decorations (.X.Y.Z) like ".NTAMD64.6.3", ".NTAMD64.10.0...14299",
                ".NTAMD64.10.0...15063" etc. and selecting particular Models section is dependent on Windows
                platform build version. */
            var validator = new CompatibilityValidationManager(driverDataBundle.Device);
            string matchingModelsSectionName = validator.MatchingModelsEntryForDevice(driverDataBundle.InfFile)?.InstallSectionName;

            return matchingModelsSectionName ?? string.Empty;
        }

        /// <summary>
        /// The factory result is cast. Anything that is not a main `DDInstallSection` becomes an
        /// `InvalidOperationException`, which ends the whole read in the caller's catch.
        /// </summary>
        private DDInstallSection GetMainDdInstallSection(string mainDdInstallSectionName)
        {
            var ddInstallSectionFactory = new DDInstallFactory(_driverDataBundle.InfFile.InfFileInfoSet);
            var ddInstallSection = ddInstallSectionFactory.CreateDDInstallSection(mainDdInstallSectionName) as DDInstallSection;

            if (ddInstallSection != null)
            {
                return ddInstallSection;
            }

            throw new InvalidOperationException("Created section is not main DDInstall section.");
        }

        private DDInstallHwSection GetHardwareDdInstallSection(string mainDdInstallSectionName)
        {
            var ddInstallSectionFactory = new DDInstallFactory(_driverDataBundle.InfFile.InfFileInfoSet);
            // Appends the enum name, so "Install.NT" becomes "Install.NT.HW", and an empty main
            // name gives ".HW". `is not true` treats a null answer from `IsSectionExist` the same
            // as false.
            string hwDdInstallSectionName = string.Join(".", mainDdInstallSectionName, DDInstallSectionType.HW);
            // A DDInstall section need not have a .HW section; without one there is nothing to read.
            if (InfFileHelpers.IsSectionExist(_driverDataBundle.InfFile.InfFileInfoSet.InfHandle, hwDdInstallSectionName) is not true)
            {
                return null;
            }

            // The section is known to exist here, so a result of the wrong type is reported as an
            // error instead of being skipped.
            var ddInstallSection = ddInstallSectionFactory.CreateDDInstallSection(hwDdInstallSectionName) as DDInstallHwSection;

            if (ddInstallSection != null)
            {
                return ddInstallSection;
            }

            throw new InvalidOperationException("Created section is not main hardware DDInstall section.");
        }

        /// <summary>
        /// Entries keep directive, then section, then entry order. The Main tag later makes HKR
        /// resolve to the device's control key.
        /// </summary>
        private void AddMainDdInstallSectionRegistryEntries(DDInstallSection mainDdInstallSection)
        {
            // For each DDInstall section -> for each AddReg directive -> for each AddReg reg section -> for each add reg entry
            List<RegistryKeyBundle> regKeyBundles = mainDdInstallSection.AddRegDirectives
                .SelectMany(dir => dir.AddRegistrySections
                    .SelectMany(sec => sec.AddRegistryEntries))
                .Select(ent => new RegistryKeyBundle(ent, DDInstallSectionType.Main))
                .ToList();

            _readRegistryKeyBundles.AddRange(regKeyBundles);
        }

        /// <summary>
        /// The HW tag later makes HKR resolve to the device's enum key instead of the control key.
        /// </summary>
        private void AddHardwareDdInstallSectionRegistryEntries(DDInstallHwSection hwDdInstallSection)
        {
            // For each hardware DDInstall section -> for each AddReg directive -> for each AddReg reg section -> for each add reg entry
            List<RegistryKeyBundle> regKeyBundles = hwDdInstallSection.AddRegDirectives
                .SelectMany(dir => dir.AddRegistrySections
                    .SelectMany(sec => sec.AddRegistryEntries))
                .Select(ent => new RegistryKeyBundle(ent, DDInstallSectionType.HW))
                .ToList();

            _readRegistryKeyBundles.AddRange(regKeyBundles);
        }

        #endregion
    }
}
