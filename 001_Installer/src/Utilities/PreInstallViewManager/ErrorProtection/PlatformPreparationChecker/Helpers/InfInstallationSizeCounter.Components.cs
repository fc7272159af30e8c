using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.Factory;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Helpers
{
    /// <summary>
    /// Space counted from the INF's sections: the files the device's install section copies, and
    /// the software components that install section adds.
    /// </summary>
    public partial class InfInstallationSizeCounter
    {
        /// <summary>
        /// Key of the component install section's line that lists the component ids.
        /// </summary>
        private const string ComponentIdsDirectiveKey = "ComponentIDs";

        /// <summary>
        /// Sums the files that the CopyFiles directives of the device's install section in the
        /// INF copy: a single "@file" and the files of every listed CopyFiles section. An INF
        /// with no models entry for the device needs nothing.
        /// </summary>
        private long GetRequiredDiskSpaceForMainFile(IInfFile infFile, IDevice device)
        {
            string installSectionName = new CompatibilityValidationManager(device).MatchingModelsEntryForDevice(infFile)?.InstallSectionName;

            if (installSectionName is null)
            {
                return 0;
            }

            return infFile.CollectCopyFilesDirectivesForModelsEntry(installSectionName)
                .Where(directive => directive is not null)
                .Sum(directive => (string.IsNullOrEmpty(directive.FileName) ? 0 : CheckFileSizeForFileName(directive.FileName))
                                  + CheckFilesSizeForCopyFilesSections(directive.CopyFilesSections));
        }

        /// <summary>
        /// The software component INF files beside this INF that the device's install adds: the
        /// AddComponent lines of its DDInstall.Components section name install sections whose
        /// ComponentIDs are the hardware ids (SWC\id) of those INF files' models entries.
        /// </summary>
        private IEnumerable<IInfFile> GetAdditionalComponents(IDevice device)
        {
            var componentsSections = new CompatibilityValidationManager(device).MatchingModelsEntryForDevice(_infFile)?.DdInstallSections
                .Where(section => section.DDInstallSectionType == DDInstallSectionType.Components)
                .ToList();

            if (componentsSections is null || componentsSections.Count == 0)
            {
                return Enumerable.Empty<IInfFile>();
            }

            List<string> componentIds = componentsSections
                .SelectMany(section => section.SectionBase?.Directives ?? new List<DirectiveBase>())
                .Where(directive => AddComponentDirective.Condition(directive))
                .Select(directive => InfFileHelpers.GetInfSectionData(_infFile.InfFileInfoSet, directive.Values.ElementAt(2)))
                .SelectMany(section => section?.Directives ?? new List<DirectiveBase>())
                .Where(directive => ComponentIdsDirectiveKey.Equals(directive.Key, StringComparison.OrdinalIgnoreCase))
                .SelectMany(directive => directive.Values)
                .ToList();

            var infFileFactory = new InfFileFactory();

            return Directory.EnumerateFiles(Path.GetDirectoryName(_infFile.InfFilePath) ?? string.Empty, "*" + Core.Constants.InfFileExtension)
                .Where(path => !path.Equals(_infFile.InfFilePath, StringComparison.OrdinalIgnoreCase))
                .Select(path => infFileFactory.CreateInfFileAsync(path).GetAwaiter().GetResult())
                .OfType<SoftwareComponentInfFile>()
                .Where(componentInf => componentInf.ModelsSections
                    .SelectMany(section => section.ModelsEntries)
                    .Any(entry => componentIds.Any(id => entry.HardwareId?.ToString()?.EndsWith(id, StringComparison.OrdinalIgnoreCase) == true)))
                .ToList();
        }
    }
}
