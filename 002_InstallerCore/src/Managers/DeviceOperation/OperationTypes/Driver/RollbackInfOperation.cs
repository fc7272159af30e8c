/*
 * Rolls back the drivers of every distinct device named in the driver data bundles, one device at
 * a time, and combines the outcomes into one driver result. RunAsync checks its inputs, builds the
 * device list and calls RollbackDevicesAsync. For each device, RollbackDevicesAsync logs progress,
 * runs the rollback off the calling thread, records the result in a DeviceOperationsSummary,
 * rescans for hardware changes and logs the outcome. InstallInfOperation returns this operation as
 * its reverse step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Core.WindowsApi.NewDevApi;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
    public class RollbackInfOperation : InfOperation
    {
        public RollbackInfOperation(
            ICollection<DriverDataBundle> infOperationsFiles,
            OperationsGroup group) :
            base(infOperationsFiles, group)
        { }

        public override string OperationUiDescription => Lang.OperationExecutor_RollbackInfDescription;
        public override string OperationLoggerDescription => "Rollback driver .INF files.";

        public override async Task<IOperationResult> RunAsync()
        {
            try
            {
                if (InfOperationFiles == null)
                {
                    throw new InvalidOperationException("InfOperationFiles are not set.");
                }

                if (RelatedGroup == null) 
                {
                    throw new InvalidOperationException("RelatedGroup is not set.");
                }

                // Distinct uses the default equality of IDevice, so bundles that share one device
                // object lead to a single rollback of it.
                var devices = InfOperationFiles.Select(f => f.Device).Distinct().ToList();
                var summaryResult = await RollbackDevicesAsync(devices).ConfigureAwait(false);

                // Left unset when any step throws.
                OperationHasBeenExecuted = true;

                return summaryResult;
            }
            catch (Exception e)
            {
                // Wraps every exception, including the input checks above, in
                // DriverOperationException and keeps the original as inner exception.
                throw new DriverOperationException(
                    $"Unknown problem with rollback of the devices. Reason: {e.Message}.", e);
            }
        }

        /// <summary>
        /// Unlike the install path there is no empty check: with no devices, All on the empty list
        /// is true, the summary result is null and becomes Success, the reboot type is its default
        /// and the message reports success.
        /// </summary>
        private static async Task<IOperationResult> RollbackDevicesAsync(ICollection<IDevice> devices)
        {
            var summaryInfo = new DeviceOperationsSummary(devices.Count);

            foreach (var dev in devices)
            {
                NotifyAboutDeviceProgress(dev);

                // Each blocking rollback runs on the thread pool but is awaited before the next
                // device starts.
                var singleDevOperationResult = await Task.Run(() =>
                    NewDevApi.Rollback(dev)).ConfigureAwait(false);

                summaryInfo.OperationsResults.Add((dev, singleDevOperationResult));

                CfgMgr32Api.ScanForHardwareChanges();
                ReactOnOperationResultForMultipleDevicesRollback(dev, singleDevOperationResult);
            }

            return ResultHelpers.GetDriverResult(
                summaryInfo.SummaryOperationResult ?? OperationResult.Success,
                summaryInfo.SummaryRebootType.GetValueOrDefault(),
                summaryInfo.LastErrorCodeOnFatalFailure,
                CreateSummaryLogMsg(summaryInfo));
        }

        private static void NotifyAboutDeviceProgress(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // A null display name or instance path is written as "NULL" so the entry still shows
            // in the log.
            Logger.Message($"Rolling back \"{device.DisplayName ?? "NULL"}\"." +
                           $"Device instance path = \"{device.DeviceInstancePath ?? "NULL"}\".");

            Logger.LogInstallationDetail(Lang.DriverRollback_RollbackSpecificDeviceMessage,
                device.DisplayName ?? "NULL", device.DeviceInstancePath ?? "NULL");
        }

        private static void ReactOnOperationResultForMultipleDevicesRollback(
            IDevice device, DriverResult result)
        {
            // FailureButContinue and any other non-success value are not logged here.
            if (result.OperationResult == OperationResult.Success)
            {
                Logger.Message($"Successful rollback of device: \"{device.DisplayName ?? "NULL"}\".");
                Logger.LogInstallationDetail(Lang.DriverRollback_RollbackResultSuccessMessage, device.DisplayName ?? "NULL");
            }
            else if (result.OperationResult == OperationResult.FatalFailure)
            {
                Logger.Error($"Problems with rollback of device: \"{device.DisplayName ?? "NULL"}\".");
                Logger.LogInstallationDetail(Lang.DriverRollback_RollbackResultFailMessage, device.DisplayName ?? "NULL");
            }
        }

        /// <summary>
        /// Example: with two devices where only the first fails fatally with code 5, the message
        /// carries the Win32Exception text for code 5; a run with only soft failures gets the
        /// Unknown error text.
        /// </summary>
        private static string CreateSummaryLogMsg(DeviceOperationsSummary deviceOperationsSummary)
        {
            if (deviceOperationsSummary.AllOperationsSucceeded == false)
            {
                if (deviceOperationsSummary.LastErrorCodeOnFatalFailure != null)
                {
                    return "Something went wrong during device rollback. Details: " +
                           $"{new Win32Exception(deviceOperationsSummary.LastErrorCodeOnFatalFailure.Value).Message}.";
                }

                return "Something went wrong during device rollback. Details: Unknown error.";
            }

            return "Device rollback was successful.";
        }
    }
}
