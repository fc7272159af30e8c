/*
 * Compares free space on the system drive with the total installation size of all device drivers,
 * and fails unless free space is strictly greater. The required size is summed per device from
 * each matching INF through InfInstallationSizeCounter. Free space comes from the Kernel32 wrapper
 * for the root of the system directory. During the check the shortfall is stored in megabytes and
 * ViewModelOnFailure reads it, so the view model must be taken after IsPlatformPreparedAsync has
 * run.
 */
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.Kernel32Api;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Helpers;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators
{
    public class DiskSpaceValidator : IPlatformValidator
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;
        /// <summary>
        /// Required minus free space, in megabytes. It is negative when space suffices, and it
        /// stays at zero if the check throws before it is set.
        /// </summary>
        private double                                 _missingDiskSpaceInMb;

        public DiskSpaceValidator(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
        }

        public WinExitCodes  ExitCodeOnError  => WinExitCodes.INSUFFICIENT_DISK_SPACE;
        public ErrorStageViewModel ViewModelOnFailure => new(HandledExceptionType.InsufficientDiskSpace, _missingDiskSpaceInMb);

        public async Task<bool> IsPlatformPreparedAsync()
        {
            try
            {
                var requiredSizeForDevices = await GetRequiredSizeForDevicesAsync().ConfigureAwait(false);
                var freeSpaceInBytes       = GetSystemDiskFreeSpace();
                // Convert.ToInt64 throws OverflowException for free space above long.MaxValue; the
                // catch below then turns that into a failed check.
                var isFreeSpaceEnough      = IsFreeSpaceForInstallation(MapUlongToLong(freeSpaceInBytes), requiredSizeForDevices);
                SetMissingDiskSpace(freeSpaceInBytes, requiredSizeForDevices);
                LogDependedOnSpaceResult(!isFreeSpaceEnough);
                return isFreeSpaceEnough;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking if platform is prepared for DiskSpaceValidator.");
            }
            return false;
        }

        public virtual ulong GetSystemDiskFreeSpace()
        {
            return Kernel32Api.GetDiskFreeSpace(Path.GetPathRoot(Environment.SystemDirectory) ?? string.Empty);
        }

        public virtual async Task<long> GetRequiredSizeForDevicesAsync()
        {
            long requiredSizeForDevices = 0L;
            foreach (var dev in _devicesData)
            {
                // Each device is measured on the thread pool but awaited before the next one, so
                // sizes are computed one at a time and summed in order.
                var requiredSizeByDevice = await Task.Run(() => GetRequiredSizeForSingleDevice(dev)).ConfigureAwait(false);
                requiredSizeForDevices += requiredSizeByDevice;
            }
            return requiredSizeForDevices;
        }

        private static void LogNoNeedOfAdditionalSpace()
        {
            Logger.Warning("The specified devices don't need any additional space for installation.");
        }

        private static void LogMissingSpaceMsg(double missingFreeSpaceInMb)
        {
            Logger.Message($"There is space for driver installation. Missing space: {Math.Round(missingFreeSpaceInMb)} MB.");
        }

        private static bool IsFreeSpaceForInstallation(long freeDiskSpace, long requiredSize)
        {
            // Equality fails: for example, 500 bytes free against 500 required returns false.
            return freeDiskSpace > requiredSize;
        }

        private static long MapUlongToLong(ulong ulongValue)
        {
            return Convert.ToInt64(ulongValue);
        }

        private static long GetRequiredSizeForSingleDevice(DeviceDataBundle deviceData)
        {
            var matchingInf = deviceData.MatchingInstallerInf;
            if (matchingInf is null)
            {
                // A device without a matching INF makes the whole sum throw, so the validator
                // reports failure instead of ignoring that device.
                throw new InvalidOperationException("Cannot measure required space. Matching INF file is null.");
            }
            var driverSizeCounter = new InfInstallationSizeCounter(matchingInf);
            return driverSizeCounter.GetInstallationSize(deviceData.Device);
        }

        private void LogDependedOnSpaceResult(bool isMoreSpaceRequired)
        {
            if (isMoreSpaceRequired)
            {
                LogMissingSpaceMsg(_missingDiskSpaceInMb);
            }
            else
            {
                LogNoNeedOfAdditionalSpace();
            }
        }

        private void SetMissingDiskSpace(ulong freeSpace, long requiredSizeForInstallation)
        {
            var systemFreeSpace        = MapUlongToLong(freeSpace);
            // For example, 200 bytes free and 500 required gives 300 missing bytes before
            // conversion, while 800 free gives -300.
            var missingDiskSpaceInByte = requiredSizeForInstallation - systemFreeSpace;
            _missingDiskSpaceInMb = InfInstallationSizeCounter.ConvertBytesToMegabytes(missingDiskSpaceInByte);
        }
    }
}
