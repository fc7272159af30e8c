/*
 * Finds the models entry in one INF models section that best fits the device's hardware IDs. It
 * first looks for an exact, case-insensitive match, trying the device's longest IDs first and, for
 * each of them, the longest INF IDs. If none is found, it takes the longest INF ID that appears as
 * a substring inside any device ID. Errors are logged and give null.
 */
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.Validators
{
    public class IdentifierInfValidator
    {
        readonly IDevice _device;

        public IdentifierInfValidator(IDevice device)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public ModelsEntry? EstimateModelsEntryForDevice(ModelsSection modelsSection)
        {
            try
            {
                // A null section, or one with no entries, gives null without any search.
                if (modelsSection == null
                    || modelsSection.ModelsEntries.Count == 0)
                {
                    return null;
                }

                // Example: device IDs "PCI\VEN_1&DEV_2&SUBSYS_3" and "PCI\VEN_1&DEV_2". An INF
                // listing "PCI\VEN_1&DEV_2" matches exactly on the second ID. An INF listing only
                // "PCI\VEN_1" has no exact match, so the partial pass returns it because it is
                // contained in both device IDs.
                return FindTheLongestSupportedIdentifier(_device.HardwareIds, modelsSection.ModelsEntries)
                    ?? FindTheLongestPartlySupportedIdentifier(_device.HardwareIds, modelsSection.ModelsEntries);
            }
            catch (Exception e)
            {
                Logger
                    .Exception(e, $"Something went wrong while estimating models section entry for device = \"{_device.DisplayName ?? "NULL"}\".");
            }
            return null;
        }

        private static ModelsEntry? FindTheLongestSupportedIdentifier(
            IEnumerable<IIdentifier> devicePciIdentifiers,
            IEnumerable<ModelsEntry> infSupportedIdentifiers
        )
        {
            // The outer order makes the most specific device ID win: the first, longest, device ID
            // with any exact INF match decides the result, even if a shorter device ID also
            // matches.
            foreach (var deviceHardwareId in devicePciIdentifiers
                .OrderByDescending(d => d.ToString().Length)
                .Select(d => d.ToString()))
            {
                // Entries without a HardwareId sort last as length 0 and are skipped by the check
                // below; the INF list is sorted again for every device ID.
                foreach (var infSupportedIdentifier in infSupportedIdentifiers.OrderByDescending(i => i.HardwareId?.ToString().Length ?? 0))
                {
                    if (deviceHardwareId != null
                        && infSupportedIdentifier.HardwareId != null
                        && deviceHardwareId.Equals(infSupportedIdentifier.HardwareId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return infSupportedIdentifier;
                    }
                }
            }
            return null;
        }

        private static ModelsEntry? FindTheLongestPartlySupportedIdentifier(
            IEnumerable<IIdentifier> devicePciIdentifiers,
            IEnumerable<ModelsEntry> infSupportedIdentifiers
        )
        {
            // An INF ID counts here when it occurs anywhere inside a device ID, so short, general
            // INF IDs can match. Sorting by length first makes the most specific such entry win.
            return infSupportedIdentifiers
                .OrderByDescending(i => i.HardwareId?.ToString().Length ?? 0)
                .FirstOrDefault(sEnt =>
                    sEnt.HardwareId != null
                            && devicePciIdentifiers.Any(
                                did =>
                                    did.ToString().Contains(sEnt.HardwareId.ToString(),
                                    StringComparison.OrdinalIgnoreCase))
                   );
        }
    }
}
