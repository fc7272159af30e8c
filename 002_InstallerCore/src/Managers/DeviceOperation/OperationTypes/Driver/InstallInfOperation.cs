/*
 * Installs a set of driver INF files one after another and folds their outcomes into one driver
 * result. RunAsync checks its inputs, removes duplicate INF files and hands them to
 * InstallInfFilesAsync. For each file, InstallInfFilesAsync logs progress, runs the install off
 * the calling thread, records the result in an InfOperationsSummary, rescans for hardware changes
 * and logs the outcome. The combined result, reboot type, last fatal error code and summary
 * message all come from that summary, and GetReverseOperations supplies the rollback used to undo
 * it.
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
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Core.WindowsApi.NewDevApi;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
    public class InstallInfOperation : InfOperation, IReversibleOperationOnFailure 
    {
        public InstallInfOperation(
            ICollection<DriverDataBundle> infOperationsFiles,
            OperationsGroup group) :
            base(infOperationsFiles, group)
        { }

        public override string OperationUiDescription => Lang.OperationExecutor_InstallInfDescription;
        public override string OperationLoggerDescription => "Installs the driver .inf files.";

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

                // Several bundles can name the same INF file; InfFileEqualityComparer collapses
                // them so each file is installed once.
                var summaryResult = await InstallInfFilesAsync(
                    InfOperationFiles
                        .Select(f => f.InfFile)
                        .Distinct(new InfFileEqualityComparer())
                        .ToList()
                    ).ConfigureAwait(false);

                // Reached only after every file has been processed; any exception skips this line
                // and leaves the flag as it was.
                OperationHasBeenExecuted = true;

                return summaryResult;
            }
            catch (Exception e)
            {
                // Every exception, including the empty-list check in InstallInfFilesAsync, is
                // rethrown as DriverOperationException with the original as inner exception.
                throw new DriverOperationException($"Unknown problem with installation of the INF file operation. Reason: {e.Message}.", e);
            }
        }

        /// <summary>
        /// The rollback receives the full bundle collection without deduplication;
        /// RollbackInfOperation reduces it to distinct devices itself.
        /// </summary>
        public IList<DriverOperation> GetReverseOperations()
        {
            if (InfOperationFiles == null)
            {
                throw new InvalidOperationException("InfOperationFiles are not set.");
            }

            if (RelatedGroup == null)
            {
                throw new InvalidOperationException("RelatedGroup is not set.");
            }

            return new List<DriverOperation>
            {
                new RollbackInfOperation(InfOperationFiles, RelatedGroup)
            };
        }

        private static async Task<IOperationResult> InstallInfFilesAsync(ICollection<IInfFile> infFiles)
        {
            if (infFiles.Count == 0)
            {
                throw new InvalidOperationException("Cannot start InstallInfFilesAsync. No INF files to install.");
            }

            var operationStatus = new InfOperationsSummary(infFiles.Count);

            foreach (var inf in infFiles)
            {
                NotifyAboutInfFilesInstallationProgress(inf);

                // The blocking install call runs on the thread pool, but each call is awaited
                // before the next starts, so files install strictly in order.
                var singleInfOperationResult = await Task.Run(() =>
                    NewDevApi.InstallDriver(inf.InfFilePath)).ConfigureAwait(false);

                operationStatus.OperationsResults.Add((inf, singleInfOperationResult));

                // Rescans for hardware changes after every file, before that file's outcome is
                // logged.
                CfgMgr32Api.ScanForHardwareChanges();
                ReactOnOperationResultForMultipleInfsInstall(inf, singleInfOperationResult);
            }

            // infFiles is never empty here, so the Success fallback and GetValueOrDefault only act
            // on an empty summary. Example: with three files where the second fails fatally,
            // AllOperationsSucceeded is false and the second file's WinApiReturnCode becomes the
            // error code.
            return ResultHelpers.GetDriverResult(
                operationStatus.SummaryOperationResult ?? OperationResult.Success,
                operationStatus.SummaryRebootType.GetValueOrDefault(),
                operationStatus.LastErrorCodeOnFatalFailure,
                CreateSummaryLogMsg(operationStatus));
        }

        private static void NotifyAboutInfFilesInstallationProgress(IInfFile installedInfFile)
        {
            if (installedInfFile == null)
            {
                throw new ArgumentNullException(nameof(installedInfFile));
            }

            Logger.Message($"Installing \"{installedInfFile.InfFilePath}\".");
            Logger.LogInstallationDetail(Lang.DriverInstall_InstallSpecificInfFileMessage, installedInfFile.InfFilePath);
        }
        /// <summary>
        /// Only Success and FatalFailure are logged; FailureButContinue or any other value produces
        /// no message.
        /// </summary>
        private static void ReactOnOperationResultForMultipleInfsInstall(
            IInfFile infFile, DriverResult result)
        {
            if (result.OperationResult == OperationResult.Success)
            {
                Logger.Message($"Successful installation of \"{infFile.InfFilePath}\".");
                Logger.LogInstallationDetail(Lang.DriverInstall_InstallationResultSuccessMessage, infFile.InfFilePath);
            }
            else if (result.OperationResult == OperationResult.FatalFailure)
            {
                Logger.Error($"Problems with installation of \"{infFile.InfFilePath}\".");
                Logger.LogInstallationDetail(Lang.DriverInstall_InstallationResultFailMessage, infFile.InfFilePath);
            }
        }
        /// <summary>
        /// A run that did not fully succeed but has no fatal failure, such as one with only soft
        /// failures, gets the Unknown error text; otherwise the last fatal code is turned into a
        /// message by Win32Exception.
        /// </summary>
        private static string CreateSummaryLogMsg(InfOperationsSummary infOperationInfo)
        {
            if (infOperationInfo.AllOperationsSucceeded == false)
            {
                if (infOperationInfo.LastErrorCodeOnFatalFailure != null)
                {
                    return "Something went wrong during driver installation. Details: " +
                           $"{new Win32Exception(infOperationInfo.LastErrorCodeOnFatalFailure.Value).Message}.";
                }

                return "Something went wrong during driver installation. Details: Unknown error.";
            }
            
            return "Installation was successful.";
        }

    }
}
