/*
 * Records one DriverResult per INF file and recomputes counts, flags and combined values over that
 * list each time a property is read, in the same way DeviceOperationsSummary does for devices. The
 * constructor count is stored apart from the list, and Reset clears only the results.
 */
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
    public class InfOperationsSummary
    {
        public IList<(IInfFile InfFile, DriverResult result)> OperationsResults { get; } = 
            new List<(IInfFile InfFile, DriverResult result)>();

        public InfOperationsSummary(int targetOperationsAmount)
        {
            OperationsAmount = targetOperationsAmount;
        }

        public int OperationsAmount { get; }

        public int FatalFailedOperationsAmount => OperationsResults
            .Count(o => o.result.OperationResult == OperationResult.FatalFailure);

        public int SoftFailedOperationsAmount => OperationsResults
            .Count(o => o.result.OperationResult == OperationResult.FailureButContinue);

        /// <summary>
        /// A list without fatal failures gives a default tuple, so result is null and the error
        /// code is null.
        /// </summary>
        public int? LastErrorCodeOnFatalFailure =>
            OperationsResults.LastOrDefault(o => o.result.OperationResult == OperationResult.FatalFailure).result?.WinApiReturnCode;

        public bool SomeOperationsFatalFailed => FatalFailedOperationsAmount > 0;
        public bool AllOperationsSucceeded => OperationsResults.All(o => o.result.OperationResult == OperationResult.Success);

        public OperationResult? SummaryOperationResult =>
            OperationsResults.OrderByDescending(o => o.result.OperationResult).FirstOrDefault().result?.OperationResult;

        /// <summary>
        /// Orders by the underlying value of the Reboot enum and keeps the largest; with an empty
        /// list the value is null.
        /// </summary>
        public RebootType? SummaryRebootType =>
            OperationsResults.OrderByDescending(o => o.result.Reboot).FirstOrDefault().result?.Reboot;

        public void Reset()
        {
            OperationsResults.Clear();
        }
    }
}
