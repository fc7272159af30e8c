/*
 * Detects devices whose INF in use compares greater than the installer's matching INF under
 * InfVersionComparer, unless the Overwrite switch is set. The constructor copies the bundles into
 * a list and rejects null entries. The check runs on the thread pool and collects offending
 * bundles for LogMessageWhenProtectionBroken. AreAllDriversOlder uses the same comparer lazily and
 * caches its answer. Errors during the check count as broken.
 */
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models.InstallationStages;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.SpecialModeSelector.Modes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors
{
    public class OlderDriverInstallProtector : IWarningPreInstallProtector
    {
        private readonly ICollection<DeviceDataBundle> _devicesToInstall = null;
        /// <summary>
        /// Null means AreAllDriversOlder has not been computed yet.
        /// </summary>
        private bool? _areAllDriversOlder = null;

        private readonly InfVersionComparer _infComparer = new();
        /// <summary>
        /// Filled by CollectDeviceBundlesForWithOlderDrivers; nothing here clears it.
        /// </summary>
        private readonly ICollection<DeviceDataBundle> _wrongVersionDevices = new List<DeviceDataBundle>();

        public OlderDriverInstallProtector(ICollection<DeviceDataBundle> devicesToCheck)
        {
            // Convert data into the list for an easier access and to prevent device collection from losing its data from the process of reading
            ICollection<DeviceDataBundle> devBundles = devicesToCheck?.ToList()
                                                       ?? throw new ArgumentNullException(nameof(devicesToCheck));

            // An empty list passes, because only null elements are rejected here.
            ThrowExceptionIfAnyDevicesDataIsNull(devBundles);

            _devicesToInstall = devBundles;
        }

        #region PRIVATE INTERFACE IMPLEMENTATION

        public Task<bool> IsProtectionBrokenAsync() 
            => Task.Run(() =>
            {
                try
                {
                    LogCheckStarting();

                    // With Overwrite set, no comparison runs and the list stays empty.
                    if (ArgsParserUtility.Instance.ParsedSwitches.Overwrite)
                    {
                        LogCheckSkippingWhenOverwriteSwitchIsEnabled();
                        return false;
                    }

                    CollectDeviceBundlesForWithOlderDrivers();
                    if (_wrongVersionDevices.Count > 0)
                        return true;

                    LogCheckEnding();
                    return false;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, "Something went wrong while checking older driver version protection.");
                }

                // Reached only from the catch block, so a failed check counts as broken.
                return true;
            });

        public bool AreAllDriversOlder
        {
            get
            {
                // After the first call the cached value is returned as is. A cached false stays
                // false because the field is no longer null.
                bool result = _areAllDriversOlder.GetValueOrDefault();

                if (_areAllDriversOlder is null)
                    result = _devicesToInstall.All(dev => _infComparer.Compare(dev.InfUsedByDevice, dev.MatchingInstallerInf) > 0);

                _areAllDriversOlder = result;
                return result;
            }
        }

        public HandledExceptionType ExceptionTypeWhenCannotContinue => HandledExceptionType.NoDriverToInstallFound;

        public WinExitCodes ExitCodeWhenError => WinExitCodes.DRIVER_FILE_NOT_FOUND;

        public PreProtectionBrokenModel CreateProtectorModel()
            => new PreProtectionBrokenModel
            {
                Header = Lang.WarningView_SomethingIsNotRight,
                Description = Lang.WarningView_DowngradeQuestion,
                IsYesButtonVisible = true,
                IsNoButtonVisible = true
            };

        public void LogMessageWhenProtectionBroken()
        {
            foreach (DeviceDataBundle bundle in _wrongVersionDevices)
                Logger.Warning($"At least one device broke driver version protection. Device name = \"{bundle?.Device?.DisplayName ?? "NULL"}\".");

            Logger.Warning(Constants.OlderDriverMessage);
            Logger.Warning(Constants.DriverOverwriteMessage);
        }

        #endregion

        #region SETUP PREPARATION METHODS

        private static void LogCheckStarting()
        {
            Logger.Message("Checking if installer drivers are older than installed.");
        }

        private static void LogCheckEnding()
        {
            Logger.Message("Checking if installer drivers are older than installed has been successfully completed.");
        }

        private static void LogCheckSkippingWhenOverwriteSwitchIsEnabled()
        {
            Logger.Message($"Parameter \"{nameof(ArgsParserUtility.Instance.ParsedSwitches.Overwrite)}\" is enabled. Skipping drivers version check.");
        }

        private static void ThrowExceptionIfAnyDevicesDataIsNull(IEnumerable<DeviceDataBundle> devicesData)
        {
            if (devicesData?.Any(static dev => dev is null) ?? true)
                throw new ArgumentException("Cannot continue driver version protection. At least one device data is NULL.");
        }
        #endregion

        #region SETUP PROTECTION VALIDATION

        private void CollectDeviceBundlesForWithOlderDrivers()
        {
            foreach (DeviceDataBundle bundle in _devicesToInstall)
            {
                // Bundles missing either INF are never counted. For example, a device with no INF
                // in use is skipped even if an installer INF matches it.
                if (bundle?.InfUsedByDevice is not null
                    && bundle?.MatchingInstallerInf is not null
                    && _infComparer.Compare(bundle.InfUsedByDevice, bundle.MatchingInstallerInf) > 0)
                    _wrongVersionDevices.Add(bundle);
            }
        }
        #endregion
    }
}
