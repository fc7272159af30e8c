/*
 * Blocks installation when a display device now runs a non-DCH driver matched through a 4ID PCI
 * identifier, and the installer's matching driver is DCH and not matched as 4ID. Only bundles with
 * an INF in use are examined, each on the thread pool and in order, and the first broken one is
 * logged and fails the check. An identifier counts as 4ID when it carries a subsystem id. For the
 * matching INF, the models entry is found through CompatibilityValidationManager. Any error there
 * yields null, which the 2ID test treats as not 2ID.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Helpers;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators
{
    public class DriverLegacy4IdToDch2IdValidator : IPlatformValidator
    {
        private readonly ICollection<DeviceDataBundle> _deviceDataBundles;

        public DriverLegacy4IdToDch2IdValidator(ICollection<DeviceDataBundle> deviceData)
        {
            _deviceDataBundles = deviceData ?? throw new ArgumentNullException(nameof(deviceData));
        }


        /// <summary>
        /// This check has no dedicated exit code and reports the general error.
        /// </summary>
        public WinExitCodes ExitCodeOnError => WinExitCodes.ERROR;


        public ErrorStageViewModel ViewModelOnFailure => new(HandledExceptionType.DriverLegacy4IdToDchError);


        public async Task<bool> IsPlatformPreparedAsync()
        {
            try
            {
                LogCheckStartingMsg();
                foreach (var bundle in _deviceDataBundles)
                {
                    // DOES NOT EVALUATE FOR INF FILES NOT ASSIGNED TO A DEVICE
                    if (bundle.InfUsedByDevice is not null)
                    {
                        // Task.Run moves the INF and models-entry lookup off the caller's thread,
                        // but the bundles are still processed one after another.
                        if (await Task.Run(() => IsSingleDeviceProtectionBroken(bundle)).ConfigureAwait(false))
                        {
                            LogInstallAttempt2IdOn4IdForDevice(bundle);
                            return false;
                        }
                    }
                }
                LogSuccessfulEndingMsg();
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking driver \"legacy 4ID to DCH\" protection.");
            }
            // Any exception in the loop is logged and treated as a failure.
            return false;
        }

        private static void LogCheckStartingMsg()
        {
            Logger.Message("Checking legacy 4ID to DCH 2ID protection.");
        }

        private static void LogSuccessfulEndingMsg()
        {
            Logger.Message("Checking legacy 4ID to DCH 2ID protection has been successfully completed");
        }

        private static void LogInstallAttempt2IdOn4IdForDevice(DeviceDataBundle? deviceInfo)
        {
            var deviceName = deviceInfo?.Device?.DisplayName ?? "NULL";
            Logger.Error($"At least on one device is try to install 2ID DCH driver on 4ID legacy driver. Device name = \"{deviceName}\".");
        }

        /// <summary>
        /// Returns false for any bundle whose device and both INFs are not all display types. For
        /// display bundles it returns true only when the installed driver is 4ID non-DCH and the
        /// matching one is 2ID DCH.
        /// </summary>
        private static bool IsSingleDeviceProtectionBroken(DeviceDataBundle deviceData)
        {
            if (deviceData is not null)
            {
                if (deviceData.Device is DisplayDevice displayDevice)
                {
                    if (deviceData.InfUsedByDevice is Core.Models.InfReader.InfFiles.InfFileTypes.DisplayInfFile displayInfFileUsedByDevice)
                    {
                        if (deviceData.MatchingInstallerInf is Core.Models.InfReader.InfFiles.InfFileTypes.DisplayInfFile matchingDisplayInfFile)
                        {
                            // Both values are computed before the &&, so the models-entry lookup
                            // runs for every display bundle even when the first test is false.
                            var isDriverInUse4IdNotDch  = IsDriverInUse4IdNotDch(displayDevice, displayInfFileUsedByDevice);
                            var isMatchingDriver2IdDch = IsMatchingDriver2IdDch(deviceData.Device, matchingDisplayInfFile);
                            return isDriverInUse4IdNotDch && isMatchingDriver2IdDch;
                        }
                    }
                }
            }
            return false;
        }

        private static bool IsDriverInUse4IdNotDch(DisplayDevice displayDevice, Core.Models.InfReader.InfFiles.InfFileTypes.DisplayInfFile displayInfFileUsedByDevice)
        {
            // Both conditions must hold: a 4ID identifier on the device's matching PCI id, and an
            // INF in use that is not typed DCH. A matching id of any other kind returns false.
            if (displayDevice.MatchingDeviceId is PciDeviceIdentifier pciDeviceId)
            {
                return IsPciIdentifier4Id(pciDeviceId) && displayInfFileUsedByDevice.GraphicsInfFileType != GraphicsInfFileType.Dch;
            }
            return false;
        }

        private static bool IsMatchingDriver2IdDch(IDevice? device, Core.Models.InfReader.InfFiles.InfFileTypes.DisplayInfFile matchingDisplayInfFile)
        {
            var isDriverMatch4Id = IsDriver4IdForDevice(device, matchingDisplayInfFile);
            // isDriverMatch4Id is a bool?, and the pattern "is false" matches only a real false,
            // so a null from a failed lookup makes this return false and the bundle passes.
            return isDriverMatch4Id is false && matchingDisplayInfFile.GraphicsInfFileType == GraphicsInfFileType.Dch;
        }

        private static bool IsPciIdentifier4Id(PciDeviceIdentifier? id)
        {
            // Because + binds tighter than ??, this reads DeviceVendorSubSystemId when it is not
            // null and falls back to SigDeviceVendorSubSystemId only when it is null. A null id
            // gives an empty string and so false.
            return (id?.DeviceVendorSubSystemId ?? string.Empty + id?.SigDeviceVendorSubSystemId).Length is not 0;
        }

        private static bool? IsDriver4IdForDevice(IDevice? device, Core.Models.InfReader.InfFiles.IInfFile infFile)
        {
            try
            {
                var modelsEntry = GetMatchingModelsEntryForDevice(device, infFile);
                // Exceptions from either call are caught here and become null, so they do not fail
                // the whole validator.
                return IsIdentifier4Id(modelsEntry.HardwareId);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while determining if driver is 4ID.");
            }
            return null;
        }

        private static Core.Models.InfReader.Sections.Models.ModelsEntry GetMatchingModelsEntryForDevice(IDevice? device, Core.Models.InfReader.InfFiles.IInfFile infFile)
        {
            var compatibilityValidator = new CompatibilityValidationManager(device);
            var modelsEntry            = compatibilityValidator.MatchingModelsEntryForDevice(infFile);
            // The entry is the one CompatibilityValidationManager picks for the device in this
            // INF. With none, the throw below ends in the catch of IsDriver4IdForDevice.
            if (modelsEntry is not null)
            {
                return modelsEntry;
            }
            var deviceDisplayName = device?.DisplayName ?? "NULL";
            var infFilePath       = infFile?.InfFilePath ?? "NULL";
            throw new InvalidOperationException($"Cannot find proper models entry for \"{deviceDisplayName}\" in file (path) = \"{infFilePath}\".");
        }

        private static bool IsIdentifier4Id(IIdentifier identifier)
        {
            if (identifier is PciDeviceIdentifier pciDeviceId)
            {
                return IsPciIdentifier4Id(pciDeviceId);
            }
            // Identifiers of other kinds throw, and IsDriver4IdForDevice turns that into null.
            throw new InvalidOperationException($"Cannot determines if driver is 4ID. Identifier = \"{identifier?.ToString() ?? "NULL"}\" is not supported.");
        }
    }
}
