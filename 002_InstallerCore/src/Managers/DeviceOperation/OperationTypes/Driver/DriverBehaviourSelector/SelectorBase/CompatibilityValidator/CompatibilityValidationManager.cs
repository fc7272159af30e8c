/*
 * Decides whether an INF file fits one device. OperatingSystemInfValidator first picks, for each
 * manufacturer entry, a models section whose target version the running OS meets.
 * IdentifierInfValidator then looks in those sections for an entry that matches the device's
 * hardware IDs. Both public methods catch and log any exception and then report no match, as false
 * or null.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.Validators;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Utilities.Logging;
using System;
using System.Linq;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator
{
    public class CompatibilityValidationManager
    {
        readonly OperatingSystemInfValidator _operatingSystemValidator;
        readonly IdentifierInfValidator _identifierValidator;

        public CompatibilityValidationManager(IDevice device)
        {
            _operatingSystemValidator = new OperatingSystemInfValidator();
            // A null device is rejected here, before the identifier validator is built from it.
            _identifierValidator = new IdentifierInfValidator(device ?? throw new ArgumentNullException(nameof(device)));
        }

        public bool IsSupportedByInf(IInfFile infFile)
        {
            try
            {
                // True as soon as any OS-compatible section yields a matching entry; Any stops
                // searching at the first hit.
                return _operatingSystemValidator.GetModelsSectionsSupportingOs(infFile).Any(sec => _identifierValidator.EstimateModelsEntryForDevice(sec) != null);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            return false;
        }

        public ModelsEntry? MatchingModelsEntryForDevice(IInfFile infFile)
        {
            try
            {
                // Returns the entry from the first section in the list that yields one. The list
                // order comes from a ConcurrentBag filled in parallel, not from the order of the
                // INF.
                foreach (var modSect in _operatingSystemValidator.GetModelsSectionsSupportingOs(infFile))
                {
                    var matchingEntry = _identifierValidator.EstimateModelsEntryForDevice(modSect);
                    if (matchingEntry != null)
                        return matchingEntry;
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            return null;
        }
    }
}
