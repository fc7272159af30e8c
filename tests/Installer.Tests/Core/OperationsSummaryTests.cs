/*
 * Checks that the INF-level and device-level summaries reduce the same driver results in the same
 * way: to the worst operation result, the strongest reboot type and the error code carried by the
 * fatal failure.
 */
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver;
using Installer.Core.Models.Enums;
using Xunit;

namespace Installer.Tests.Core
{
    public class OperationsSummaryTests
    {
        [Fact]
        public void InfAndDeviceSummariesReportTheWorstResultAndTheStrongestReboot()
        {
            // The results cover every level: one fatal failure with error code 5, one failure that
            // continues and two successes, with final, continuation and no reboot.
            var results = new[]
            {
                ResultHelpers.GetDriverResult(OperationResult.Success, RebootType.FinalReboot),
                ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot, 5),
                ResultHelpers.GetDriverResult(OperationResult.FailureButContinue, RebootType.BeforeContinuationReboot),
                ResultHelpers.GetDriverResult(OperationResult.Success, RebootType.NoReboot),
            };
            // Both summaries are sized for the number of results, and each result is added paired
            // with null.
            var infSummary = new InfOperationsSummary(results.Length);
            var deviceSummary = new DeviceOperationsSummary(results.Length);
            foreach (var result in results)
            {
                infSummary.OperationsResults.Add((null, result));
                deviceSummary.OperationsResults.Add((null, result));
            }

            Assert.Equal(OperationResult.FatalFailure, infSummary.SummaryOperationResult);
            // BeforeContinuationReboot is reported over FinalReboot, so it ranks as the stronger
            // of the two, whatever result each came with.
            Assert.Equal(RebootType.BeforeContinuationReboot, infSummary.SummaryRebootType);
            Assert.Equal(5, infSummary.LastErrorCodeOnFatalFailure);
            Assert.Equal(OperationResult.FatalFailure, deviceSummary.SummaryOperationResult);
            Assert.Equal(RebootType.BeforeContinuationReboot, deviceSummary.SummaryRebootType);
            Assert.Equal(5, deviceSummary.LastErrorCodeOnFatalFailure);
        }
    }
}
