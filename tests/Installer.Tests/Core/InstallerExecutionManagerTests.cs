/*
 * Runs lists of driver operations through InstallerExecutionManager and checks the merged result
 * it returns. The tests cover operations running in the given order, an operation whose own
 * condition fails being skipped, and reversal of the earlier changes after a fatal failure or a
 * failed verification. They also cover how results and reboot requests are combined. The nested
 * types feed the manager a fixed order, return a fixed result without touching the disk, or bring
 * a folder back after deleting it. Each test works in its own temporary folder, removed on
 * dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.ConditionTypes;
using Installer.Core.Managers.DeviceOperation.Executor;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationDefinitions;
using Installer.Core.Managers.DeviceOperation.OperationTypes;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Xunit;

namespace Installer.Tests.Core
{
    public sealed class InstallerExecutionManagerTests : IDisposable
    {
        private readonly TempDirectory _dir = new TempDirectory();

        /// <summary>Hands the operations over in the order given.</summary>
        private sealed class Definition : IOperationsDefinition
        {
            private readonly DriverOperation[] _operations;

            public Definition(DriverOperation[] operations) => _operations = operations;

            public DriverOperationType DriverOperationType => DriverOperationType.Installation;

            public IEnumerable<DriverOperation> OrderedOperations => _operations;
        }

        /// <summary>
        /// Returns the same prebuilt result on every run, so the merging of results and reboots can
        /// be tested apart from any file work. Its logger description is the result's name.
        /// </summary>
        private sealed class FixedResultOperation : DriverOperation
        {
            private readonly IOperationResult _result;

            public FixedResultOperation(OperationResult result, RebootType reboot) =>
                _result = ResultHelpers.GetGeneralResult(result, reboot);

            public override string OperationUiDescription => null;

            public override string OperationLoggerDescription => _result.OperationResult.ToString();

            public override Task<IOperationResult> RunAsync() => Task.FromResult(_result);
        }

        /// <summary>
        /// A folder delete after which the folder comes back empty, as if a running program made
        /// it again, so the delete's verification fails.
        /// </summary>
        private sealed class DeleteFolderThatComesBack : DeleteFolderOperation
        {
            public DeleteFolderThatComesBack(string destinationPath) : base(destinationPath)
            {
            }

            public override async Task<IOperationResult> RunAsync()
            {
                var result = await base.RunAsync();
                // The folder is recreated after the base delete has produced its result. The
                // returned result therefore stays as the delete reported it, and only a later
                // check of the folder sees the problem.
                Directory.CreateDirectory(DestinationPath);
                return result;
            }
        }

        private static Task<IOperationResult> RunAsync(params DriverOperation[] operations) =>
            RunAsync(false, operations);

        /// <summary>
        /// The verify flag sets VerifyOperationsAfterExecution, and CancellationToken.None means no
        /// test cancels a run.
        /// </summary>
        private static Task<IOperationResult> RunAsync(bool verify, params DriverOperation[] operations) =>
            new InstallerExecutionManager(
                new InstallerExecutionInfo { OperationsDefinition = new Definition(operations), VerifyOperationsAfterExecution = verify },
                CancellationToken.None).ExecuteOperationsAsync();

        public void Dispose() => _dir.Dispose();

        [Fact]
        public async Task RunsOperationsInTurnAndSkipsOneWhoseConditionFails()
        {
            var source = _dir.File("source.txt", "driver");
            var stagingFolder = Path.Combine(_dir.Root, "staging");
            var staged = Path.Combine(stagingFolder, "driver.txt");
            var final = Path.Combine(_dir.Root, "final.txt");
            var skipped = new DeleteFileOperation(final);
            // The condition points at a file that is never created, so this delete of final.txt
            // must be skipped. Otherwise final.txt would be gone and the read below would throw.
            skipped.OperationOwnConditions.Add(FileExistenceCondition.FileExists(Path.Combine(_dir.Root, "missing.txt")));

            // The staging folder does not exist yet, and the second copy reads the file the first
            // one wrote. The expected success therefore depends on the operations running in turn,
            // with the folder delete coming after both copies.
            var result = await RunAsync(
                new CopyFileOverwriteOperation(source, staged),
                new CopyFileOverwriteOperation(staged, final),
                new DeleteFolderOperation(stagingFolder),
                skipped);

            Assert.Equal(OperationResult.Success, result.OperationResult);
            Assert.Equal("driver", File.ReadAllText(final));
            Assert.False(Directory.Exists(stagingFolder));
        }

        [Fact]
        public async Task FatalFailureReversesTheOperationsDoneBeforeIt()
        {
            var source = _dir.File("source.txt", "new");
            var deleted = _dir.File("deleted.txt", "original");
            var copied = Path.Combine(_dir.Root, "copied.txt");
            // The zip below holds Graphics/igd.inf, so decompressing into output overwrites this
            // file. Its original text must be back after reversal.
            var replaced = _dir.File("output/Graphics/igd.inf", "original");

            var result = await RunAsync(
                new CopyFileOverwriteOperation(source, copied),
                new DeleteFileOperation(deleted),
                new DecompressFileOperation(_dir.Zip("drivers.zip", "Graphics/igd.inf"), Path.Combine(_dir.Root, "output")),
                new CopyFileOverwriteOperation(Path.Combine(_dir.Root, "missing.txt"), Path.Combine(_dir.Root, "never.txt")));

            Assert.Equal(OperationResult.FatalFailure, result.OperationResult);
            Assert.False(File.Exists(copied));
            Assert.Equal("original", File.ReadAllText(deleted));
            Assert.Equal("original", File.ReadAllText(replaced));
        }

        [Fact]
        public async Task AnOperationThatFailsItsVerificationIsReversedToo()
        {
            var deleted = _dir.File("Graphics/igd.inf", "original");

            // Verification is turned on here, because the helper's fault only shows when the
            // folder is checked after the operation has run.
            var result = await RunAsync(true, new DeleteFolderThatComesBack(Path.GetDirectoryName(deleted)));

            Assert.Equal(OperationResult.FatalFailure, result.OperationResult);
            // The folder came back empty, so the file's original text can only return through
            // reversal of the delete.
            Assert.Equal("original", File.ReadAllText(deleted));
        }

        [Fact]
        public async Task ReportsTheWorstResultAndTheStrongestReboot()
        {
            // Expected here: FatalFailure outranks FailureButContinue and Success, and
            // BeforeContinuationReboot outranks FinalReboot and NoReboot. The reboot requested
            // before the fatal step is kept in the final result.
            var result = await RunAsync(
                new FixedResultOperation(OperationResult.Success, RebootType.FinalReboot),
                new FixedResultOperation(OperationResult.FailureButContinue, RebootType.BeforeContinuationReboot),
                new FixedResultOperation(OperationResult.FatalFailure, RebootType.NoReboot));

            Assert.Equal(OperationResult.FatalFailure, result.OperationResult);
            Assert.Equal(RebootType.BeforeContinuationReboot, result.Reboot);
        }
    }
}
