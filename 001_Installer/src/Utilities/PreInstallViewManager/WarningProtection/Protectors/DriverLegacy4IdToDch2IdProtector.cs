/*
 * Flags a device when two things hold together. Its installed display driver, which is not DCH,
 * was matched through a 4ID PCI identifier. The installer's matching INF is DCH and matches the
 * device through an entry that is not 4ID. IsProtectionBrokenAsync walks the bundles one at a time
 * on the thread pool and collects the offending ones in a list, which
 * LogMessageWhenProtectionBroken reads afterwards, so logging only has content after the check. A
 * PCI identifier counts as 4ID when it carries a non-empty subsystem part. Any exception in the
 * check is logged and reported as broken.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models.InstallationStages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors
{
    public class DriverLegacy4IdToDch2IdProtector : IWarningPreInstallProtector
    {
        private readonly ICollection<DeviceDataBundle> _devicesToCheck = null;
        /// <summary>
        /// Filled by IsProtectionBrokenAsync; nothing here clears it, so each call adds to what
        /// earlier calls found.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _devicesWhichBreakProtection = new List<DeviceDataBundle>();

        public DriverLegacy4IdToDch2IdProtector(ICollection<DeviceDataBundle> devicesToCheck)
        {
            // Rejects a null or empty collection, or one with a null element, before anything is
            // stored.
            VerifyDevicesDataPreparation(devicesToCheck);
            _devicesToCheck = devicesToCheck;
        }

        #region PRIVATE INTERFACE IMPLEMENTATION

        public HandledExceptionType ExceptionTypeWhenCannotContinue
            => HandledExceptionType.DriverLegacy4IdToDchWarning;

        public WinExitCodes ExitCodeWhenError => WinExitCodes.DRIVER_FILE_NOT_FOUND;

        public async Task<bool> IsProtectionBrokenAsync()
        {
            try
            {
                LogCheckStarting();

                foreach (DeviceDataBundle bundle in _devicesToCheck)
                {
                    // Bundles with no installed INF are skipped here.
                    if (bundle.InfUsedByDevice != null && await Task
                        .Run(() => IsSingleDeviceProtectionBroken(bundle))
                        .ConfigureAwait(false))
                        _devicesWhichBreakProtection.Add(bundle);
                }

                LogCheckSuccessfulEnding();
                // True as soon as at least one bundle was added in this or an earlier call.
                return _devicesWhichBreakProtection.Count > 0;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while checking driver \"legacy 4ID to DCH\" protection.");
            }

            // Reached only from the catch block, so a check that fails counts as broken.
            return true;
        }

        public PreProtectionBrokenModel CreateProtectorModel()
            => new PreProtectionBrokenModel
            {
                Header = Lang.WarningView_SomethingIsNotRight,
                Description = Lang.WarningView_Legacy4IDToDCH2IDDriverUpdateQuestion,
                IsYesButtonVisible = true,
                IsNoButtonVisible = true
            };

        public void LogMessageWhenProtectionBroken()
        {
            // Empty until IsProtectionBrokenAsync has run.
            foreach (DeviceDataBundle bundle in _devicesWhichBreakProtection)
            {
                string deviceName = bundle?.Device?.DisplayName ?? "NULL";
                Logger.Warning($"At least on one device is try to install 2ID DCH driver on 4ID legacy driver. Device name = \"{deviceName}\".");
            }
        }
        #endregion

        #region SETUP PREPARATION METHODS
        private static void LogCheckStarting()
        {
            Logger.Message("Checking legacy 4ID to DCH 2ID protection.");
        }

        private static void LogCheckSuccessfulEnding()
        {
            Logger.Message("Checking legacy 4ID to DCH 2ID protection has been successfully completed");
        }

        private static void VerifyDevicesDataPreparation(ICollection<DeviceDataBundle> devicesData)
        {
            if (devicesData is null)
                throw new ArgumentNullException(nameof(devicesData));

            if (devicesData.Count == 0)
                throw new ArgumentException("Cannot continue driver \"legacy 4ID to DCH\" validation. There is no devices to verify.");

            // Check if data is correct
            if (devicesData.Any(static i => i is null))
                throw new InvalidOperationException("Cannot continue driver \"legacy 4ID to DCH\" validation. At least one data of the device is NULL");
        }
        #endregion

        #region SETUP PROTECTION VALIDATION
        private static bool IsSingleDeviceProtectionBroken(DeviceDataBundle deviceData)
        {
            // All three parts must have the display types. If any part is missing or has another
            // type, the device does not count as broken.
            if (deviceData is not null
                && deviceData.Device is DisplayDevice displayDevice
                && deviceData.InfUsedByDevice is DisplayInfFile displayInfFileUsedByDevice
                && deviceData.MatchingInstallerInf is DisplayInfFile matchingDisplayInfFile)
            {
                bool isDriverInUse4IdNotDch = IsDriverInUse4IdNotDch(displayDevice, displayInfFileUsedByDevice);
                bool isMatchingDriver2IdDch = IsMatchingDriver2IdDch(deviceData.Device, matchingDisplayInfFile);
                // The non-short-circuit & runs both helpers, so the matching-entry lookup, and any
                // exception it logs, happens even when the installed driver is not 4ID.
                return isDriverInUse4IdNotDch & isMatchingDriver2IdDch;
            }

            return false;
        }

        private static bool IsDriverInUse4IdNotDch(DisplayDevice displayDevice, DisplayInfFile displayInfFileUsedByDevice)
        {
            // All three conditions must hold: the device's matching ID is a PCI identifier, that
            // identifier is 4ID, and the INF in use is not DCH.
            return displayDevice.MatchingDeviceId is PciDeviceIdentifier pciDeviceId
                   && IsPciIdentifier4Id(pciDeviceId)
                   && displayInfFileUsedByDevice.GraphicsInfFileType != GraphicsInfFileType.Dch;
        }

        private static bool IsMatchingDriver2IdDch(IDevice device, DisplayInfFile matchingDisplayInfFile)
        {
            // Null means the models-entry lookup failed or the identifier type was unsupported.
            bool? result = IsDriver4IdForDevice(device, matchingDisplayInfFile);

            // Flips the value so that true means "not 4ID"; a null stays null.
            if (result.HasValue)
                result = !result.Value;

            // GetValueOrDefault turns a null into false, so a failed lookup never counts as 2ID
            // DCH. For example, a lookup that finds a 4ID entry gives true, which the flip turns
            // to false, so the method returns false.
            return result.GetValueOrDefault()
                && matchingDisplayInfFile.GraphicsInfFileType == GraphicsInfFileType.Dch;
        }
        #endregion 

        #region PCI IDENTIFIER GUESSER
        /// <summary>
        /// The ?? operator falls back to SigDeviceVendorSubSystemId only when
        /// DeviceVendorSubSystemId is null, not when it is empty. For example, "" gives length 0,
        /// and the result is false without checking Sig. A null id, or a null Sig, is turned into
        /// "" by the interpolation, so the result is false.
        /// </summary>
        private static bool IsPciIdentifier4Id(PciDeviceIdentifier id)
            => (id?.DeviceVendorSubSystemId ?? $"{id?.SigDeviceVendorSubSystemId}").Length != 0;
        #endregion

        #region ID RESOLVING

        /// <summary>
        /// Turns every failure into null instead of throwing. This covers a missing models entry
        /// and a non-PCI hardware ID.
        /// </summary>
        private static bool? IsDriver4IdForDevice(IDevice device, IInfFile infFile)
        {
            try
            {
                ModelsEntry matchingModelsEntry = GetMatchingModelsEntryForDevice(device, infFile);

                return IsIdentifier4Id(matchingModelsEntry.HardwareId);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while determining if driver is 4ID.");
            }

            return null;
        }

        private static ModelsEntry GetMatchingModelsEntryForDevice(IDevice device, IInfFile infFile)
        {
            // A new validation manager is built for each device. A null entry from it is turned
            // into an exception that IsDriver4IdForDevice catches.
            CompatibilityValidationManager manager = new(device);
            ModelsEntry modelsEntry = manager.MatchingModelsEntryForDevice(infFile);

            if (modelsEntry != null)
                return modelsEntry;

            string deviceName = device?.DisplayName ?? "NULL";
            string infFilePath = infFile?.InfFilePath ?? "NULL";
            throw new InvalidOperationException($"Cannot find proper models entry for \"{deviceName}\" in file (path) = \"{infFilePath}\".");
        }

        private static bool IsIdentifier4Id(IIdentifier identifier)
        {
            if (identifier is PciDeviceIdentifier pciDeviceIdentifier)
                return IsPciIdentifier4Id(pciDeviceIdentifier);

            // Only PCI identifiers can be judged. Any other type throws here, and the caller logs
            // it and returns null.
            throw new InvalidOperationException($"Cannot determines if driver is 4ID. Identifier = \"{identifier?.ToString() ?? "NULL"}\" is not supported.");
        }

        #endregion
    }
}
