/*
 * Fails the platform check when any device bundle reports device problem code 12 or 14, and pairs
 * that failure with a reboot-required exit code and an auto-reboot error view. Devices are checked
 * in collection order. The first match is logged by display name and stops the scan, and an empty
 * collection passes.
 */
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators
{
    public class DeviceRebootRequiredValidator : IPlatformValidator
    {
        private readonly ICollection<DeviceDataBundle> _devicesToCheck;

        public DeviceRebootRequiredValidator(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesToCheck = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
        }

        public WinExitCodes ExitCodeOnError => WinExitCodes.REBOOT_REQUIRED_BEFORE_SETUP;

        /// <summary>
        /// A new view model is built on each read.
        /// </summary>
        public ErrorStageViewModel ViewModelOnFailure => new(HandledExceptionType.AutoRebootRequired);

        public async Task<bool> IsPlatformPreparedAsync()
        {
            try
            {
                LogCheckStartingMsg();
                foreach (var dev in _devicesToCheck)
                {
                    if (await IsRebootRequiredForDeviceAsync(dev).ConfigureAwait(false))
                    {
                        LogDeviceNeedRebootBeforeContinuation(dev);
                        return false;
                    }
                }
                LogSuccessfulEndingMsg();
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking if any device needs reboot before continuation.");
            }
            // An exception while reading device data is logged and counted as a failure, so the
            // reboot error is reported instead of the check being skipped.
            return false;
        }

        private static Task<bool> IsRebootRequiredForDeviceAsync(DeviceDataBundle deviceInfo)
        {
            // The property read runs on a thread-pool thread through Task.Run, and the result is
            // only the problem-code comparison.
            return Task.Run(() =>
            {
                var deviceProblemCode = deviceInfo.Device.DeviceProblemCode;
                // Only these two codes count; any other code, including zero, means this device
                // needs no reboot.
                return deviceProblemCode is 14 or 12;
            });
        }

        private static void LogCheckStartingMsg()
        {
            Logger.Message("Checking if any device needs reboot.");
        }

        private static void LogSuccessfulEndingMsg()
        {
            Logger.Message("Checking if any device needs reboot has been successfully completed.");
        }

        private static void LogDeviceNeedRebootBeforeContinuation(DeviceDataBundle deviceInfo)
        {
            Logger.Message($"At least one device needs reboot before continuation. Device name = \"{deviceInfo.Device.DisplayName ?? "NULL"}\".");
        }
    }
}
