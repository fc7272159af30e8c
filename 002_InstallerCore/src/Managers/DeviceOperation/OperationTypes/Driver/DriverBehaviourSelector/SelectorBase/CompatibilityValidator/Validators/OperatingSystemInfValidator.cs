/*
 * Selects, for each manufacturer entry in an INF, a models section whose target OS version the
 * running system meets. Manufacturer entries are scanned in parallel into a ConcurrentBag. Each
 * section's TargetOSVersion is turned into a System.Version and compared with
 * Environment.OSVersion, which subclasses can replace through the virtual UserOsOperatingSystem.
 */
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.Manufacturer;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.Validators
{
    public class OperatingSystemInfValidator
    {
        public virtual ICollection<ModelsSection> GetModelsSectionsSupportingOs(IInfFile infFile)
        {
            try
            {
                if (infFile == null)
                    throw new ArgumentNullException(nameof(infFile));

                var manEntries = infFile.ManufacturerSection.ManufacturerEntries;
                var resultBag = new ConcurrentBag<ModelsSection>();
                // Each manufacturer entry contributes at most one section, and entries with no
                // supported section add nothing. The resulting order is not the order of the INF.
                Parallel.ForEach(manEntries, ent => {
                    var m = SelectModelsSectionSupportingOs(ent);
                    if (m != null)
                        resultBag.Add(m);
                });
                return resultBag.ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while getting models sections supporting OS. User Os = \"{UserOsOperatingSystem}\", InfFilePath = \"{infFile?.InfFilePath ?? "NULL"}\".");
            }
            // On any failure, including a null infFile, the caller gets an empty list rather than
            // an exception.
            return new List<ModelsSection>();
        }

        protected virtual OperatingSystem UserOsOperatingSystem => Environment.OSVersion;

        private ModelsSection? SelectModelsSectionSupportingOs(ManufacturerEntry manEntry)
        {
            ModelsSection? modsSection = null;
            // Keeps the last qualifying section in declaration order, not the highest version.
            // Sections targeting 6.1 then 10.0 on a 10.0 system give 10.0; declared in reverse
            // order, they would give 6.1.
            foreach (var mod in manEntry.ModelsSections)
            {
                var tar = mod.TargetOsVersion;
                if (tar != null && IsSupportingUserOS(tar))
                {
                    modsSection = mod;
                }
            }
            return modsSection;
        }

        private bool IsSupportingUserOS(TargetOSVersion targetOsVersion)
        {
            try
            {
                string? targetOsString = null;
                // Major and minor must both parse as integers; otherwise no base version string is
                // formed.
                if (int.TryParse(targetOsVersion.OSMajorVersion, out int majorVersion) && int.TryParse(targetOsVersion.OSMinorVersion, out int minVersion))
                    targetOsString = $"{majorVersion}.{minVersion}";

                // Example: major "10", minor "0" and build "19041" give "10.0.19041"; with no
                // parseable build the string stays "10.0".
                if (int.TryParse(targetOsVersion.BuildNumber, out int build))
                    targetOsString += $".{build}";

                if (targetOsString == null)
                    return false;

                var targetOsVer = new Version(targetOsString);

                // The user's version must be equal or newer. A user version of 10.0.19045 against
                // target "10.0" compares greater, so the section is supported.
                return UserOsOperatingSystem.Version.CompareTo(targetOsVer) >= 0;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return false;
        }
    }
}
