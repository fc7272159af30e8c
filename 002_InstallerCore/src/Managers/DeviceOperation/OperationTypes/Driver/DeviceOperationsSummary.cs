/*
 * Collects one DriverResult per device and recomputes every count, flag and combined value from
 * that list on each read, so nothing is cached and Reset only has to empty the list.
 * OperationsAmount is just the number given to the constructor and is never compared with how many
 * results were added.
 */
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
    public class DeviceOperationsSummary
    {
        public IList<(IDevice dev, DriverResult result)> OperationsResults { get; } =
            new List<(IDevice dev, DriverResult result)>();

        public DeviceOperationsSummary(int targetOperationsAmount)
        {
            OperationsAmount = targetOperationsAmount;
        }

        public int OperationsAmount { get; }

        public int FatalFailedOperationsAmount =>
            OperationsResults.Count(o => o.result.OperationResult == OperationResult.FatalFailure);

        public int SoftFailedOperationsAmount =>
            OperationsResults.Count(o => o.result.OperationResult == OperationResult.FailureButContinue);

        /// <summary>
        /// When no entry is a fatal failure, LastOrDefault returns a default tuple whose result is
        /// null, so the code comes out as null instead of throwing.
        /// </summary>
        public int? LastErrorCodeOnFatalFailure =>
            OperationsResults
                .LastOrDefault(o => o.result.OperationResult == OperationResult.FatalFailure)
                .result?.WinApiReturnCode;

        public bool SomeOperationsFatalFailed => FatalFailedOperationsAmount > 0;
        public bool AllOperationsSucceeded => OperationsResults.All(o => o.result.OperationResult == OperationResult.Success);

        /// <summary>
        /// Keeps the entry with the largest underlying enum value; an empty list yields null, which
        /// callers replace with Success.
        /// </summary>
        public OperationResult? SummaryOperationResult =>
            OperationsResults.OrderByDescending(o => o.result.OperationResult).FirstOrDefault().result?.OperationResult;

        public RebootType? SummaryRebootType =>
            OperationsResults.OrderByDescending(o => o.result.Reboot).FirstOrDefault().result?.Reboot;

        public void Reset()
        {
            OperationsResults.Clear();
        }
    }
}
