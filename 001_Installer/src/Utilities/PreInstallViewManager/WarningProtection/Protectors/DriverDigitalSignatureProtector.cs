/*
 * Decides before installation whether any driver INF matched to the devices fails
 * SetupApi.VerifyInfFile, and reports that as a warning condition. The constructor gathers the
 * non-null matching INFs and throws when none exist, so a constructed protector starts with a
 * non-empty list. IsProtectionBrokenAsync skips the check under the disable switch or Mup mode.
 * Otherwise it verifies each INF on a worker thread and records failures in a list that
 * LogMessageWhenProtectionBroken later reads. Any exception during the check is logged and
 * reported as broken, the same as an unsigned driver.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;
using Installer.Core.Managers;
using Installer.Models.InstallationStages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.SpecialModeSelector.Modes;
using Installer.Core.Resources.Languages;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors
{
    public class DriverDigitalSignatureProtector : IWarningPreInstallProtector
    {
        /// <summary>
        /// Filled only by CollectUnsignedDriversAsync and read by LogMessageWhenProtectionBroken,
        /// so it stays empty until IsProtectionBrokenAsync has actually run the verification.
        /// </summary>
        private readonly ICollection<IInfFile> _unsignedDrivers = new List<IInfFile>();
        private readonly ICollection<IInfFile> _driversToCheck = new List<IInfFile>();

        public DriverDigitalSignatureProtector(ICollection<DeviceDataBundle> deviceToCheck)
        {
            foreach (DeviceDataBundle device in deviceToCheck ?? throw new ArgumentNullException(nameof(deviceToCheck)))
            {
                var inf = device.MatchingInstallerInf;
                if (inf is not null)
                {
                    _driversToCheck.Add(inf);
                }
            }

            // Devices with no matching installer INF are dropped first. Example: three devices,
            // one without a matching INF, leave two drivers to check. If none match, the count
            // check throws ArgumentException and no protector is created.
            VerifyDriversToInstallPreparation(_driversToCheck);
        }

        /// <summary>
        /// Returns true when at least one INF fails verification or when anything throws, and false
        /// when all pass or the check is skipped. The ending message is logged only on the
        /// all-signed path.
        /// </summary>
        public async Task<bool> IsProtectionBrokenAsync()
        {
            try
            {
                LogStartingMessage();

                // A skip reports the protection as intact without touching _unsignedDrivers.
                if (SkipAndLogVerificationIfNeeded())
                {
                    return false;
                }

                await CollectUnsignedDriversAsync().ConfigureAwait(false);

                if (_unsignedDrivers.Count > 0)
                {
                    return true;
                }

                LogEndingMessage();

                return false;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking driver digital signature protection.");
            }

            return true;
        }

        public HandledExceptionType ExceptionTypeWhenCannotContinue => HandledExceptionType.DriverDigitalSignatureError;

        public WinExitCodes ExitCodeWhenError => WinExitCodes.DRIVER_DIGITAL_SIGNATURE_MISSING;

        public PreProtectionBrokenModel CreateProtectorModel()
        {
            return new PreProtectionBrokenModel
            {
                Header = Lang.WarningView_SomethingIsNotRight,
                Description = Lang.WarningView_DriverDigitalSignatureVerificationQuestion,
                IsYesButtonVisible = true,
                IsNoButtonVisible = true,
            };
        }

        /// <summary>
        /// Writes one warning per INF recorded by IsProtectionBrokenAsync, then the shared
        /// missing-signature message; with an empty list only that final message is logged.
        /// </summary>
        public void LogMessageWhenProtectionBroken()
        {
            foreach (IInfFile unsigned in _unsignedDrivers)
            {
                LogDriverNotSigned(unsigned);
            }

            Logger.Warning(Constants.DriverDigitalSignatureMissingMessage);
        }

        private static void VerifyDriversToInstallPreparation(ICollection<IInfFile> infFiles)
        {
            ThrowExceptionIfCollectionIsNull(infFiles);
            ThrowExceptionIfCollectionCountZero(infFiles); 
            ThrowExceptionIfAnyOfElementIsNull(infFiles);
        }

        /// <summary>
        /// The command-line switch is checked before Mup mode, and either one alone skips
        /// verification, each with its own log line.
        /// </summary>
        private static bool SkipAndLogVerificationIfNeeded()
        {
            if (SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.DisableDigitalSignatureVerification)
            {
                LogSkippingForSwitchEnabled();
                return true;
            }

            if (ExitCodesManager.IsMupModeEnabled)
            {
                LogSkippingForMupModeEnabled();
                return true;
            }

            return false;
        }

        private static void ThrowExceptionIfCollectionIsNull(ICollection<IInfFile> infFiles)
        {
            if (infFiles is null)
            {
                throw new ArgumentNullException(nameof(infFiles));
            }
        }

        private static void ThrowExceptionIfCollectionCountZero(ICollection<IInfFile> infFiles)
        {
            if (infFiles.Count == 0)
            {
                throw new ArgumentException("There is no drivers matching to the specified devices.");
            }
        }

        private static void ThrowExceptionIfAnyOfElementIsNull(ICollection<IInfFile> infFiles)
        {
            if (infFiles.Any(i => i is null))
            {
                throw new InvalidOperationException("Cannot continue driver digital signature validation. " +
                    "At least one INF file is NULL");
            }
        }

        private static void LogDriverNotSigned(IInfFile driver)
        {
            // A null driver or null path is logged as NULL instead of throwing.
            Logger.Warning($"The driver is not signed digitally. Path = \"" + 
                $"{driver?.InfFilePath ?? "NULL"}" + 
                $"\".");
        }
        private static void LogStartingMessage()
        {
            Logger.Message("Checking drivers digital signature.");
        }

        private static void LogEndingMessage()
        {
            Logger.Message("Checking drivers digital signature protection has been successfully completed.");
        }

        private static void LogSkippingForSwitchEnabled()
        {
            Logger.Message("Parameter \"DisableDigitalSignatureVerification\" is enabled. Skipping digital signature check of the drivers.");
        }

        private static void LogSkippingForMupModeEnabled()
        {
            Logger.Message($"Mup mode is enabled. Skipping digital signature check of the drivers.");
        }

        /// <summary>
        /// Runs on a thread-pool thread; ToList makes every VerifyInfFile call finish before any
        /// driver is added. A driver counts as unsigned when VerifyInfFile returns false for its
        /// INF path.
        /// </summary>
        private Task CollectUnsignedDriversAsync()
        {
            return Task.Run(() =>
            {
                foreach (IInfFile driver in _driversToCheck.Where(drv => !SetupApi.VerifyInfFile(drv.InfFilePath)).ToList())
                {
                    _unsignedDrivers.Add(driver);
                }
            });
        }
    }
}
