/*
 * Uninstalls the distinct INF files of a driver bundle one after another and reports a combined
 * result. RunAsync checks its inputs, removes duplicate INFs with InfFileEqualityComparer, and
 * awaits the per-file loop. Any exception, including one from its own input checks, is rethrown as
 * a DriverOperationException carrying the original message. For each INF the loop logs progress,
 * runs the uninstall on the thread pool, records the result, rescans hardware and logs the
 * outcome. The summary then supplies the overall result, reboot type and log text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationGroups;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.CfgMgr32Api;
using Installer.Core.WindowsApi.NewDevApi;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver
{
  public class UninstallInfOperation : InfOperation
  {
    public UninstallInfOperation(ICollection<Models.DriverDataBundle> infOperationsFiles, OperationsGroup group) : base(infOperationsFiles, group)
    {
    }

    public override string OperationUiDescription => Lang.OperationExecutor_UninstallInfDescription;

    public override string OperationLoggerDescription => "Uninstalls the driver .inf files.";

    public override async Task<IOperationResult> RunAsync()
    {
      try
      {
        if (InfOperationFiles == null)
        {
          throw new InvalidOperationException($"{nameof(InfOperationFiles)} are not set.");
        }

        if (RelatedGroup == null)
        {
          throw new InvalidOperationException($"{nameof(RelatedGroup)} is not set.");
        }

        var driverResult = await UninstallInfFilesAsync(InfOperationFiles.Select(f => f.InfFile).Distinct(new InfFileEqualityComparer()).ToList()).ConfigureAwait(false);
        // Set only after the uninstall loop finishes without throwing.
        OperationHasBeenExecuted = true;

        return driverResult;
      }
      catch (Exception exception)
      {
        throw new DriverOperationException("Problem with uninstallation of the INF file operation. Reason: " + exception.Message + ".", exception);
      }
    }

    private static async Task<IOperationResult> UninstallInfFilesAsync(ICollection<IInfFile> infFiles)
    {
      // Created with the INF count, and each file's result is added to it as the loop runs.
      var operationStatus = new InfOperationsSummary(infFiles.Count);
      foreach (var inf in infFiles)
      {
        NotifyAboutInfFilesUninstallationProgress(inf);
        // The native uninstall runs on a worker thread. Files are still processed strictly one at
        // a time, because each iteration awaits this call before the next one starts.
        var result = await Task.Run(() => NewDevApi.UninstallDriver(inf.InfFilePath)).ConfigureAwait(false);
        operationStatus.OperationsResults.Add((inf, result));

        // The rescan runs after every INF, including failed ones, before the outcome is logged.
        CfgMgr32Api.ScanForHardwareChanges();
        ReactOnOperationResultForMultipleInfsUninstall(inf, result);
      }

      // GetValueOrDefault gives the enum defaults when the summary has no overall result or reboot
      // type to report.
      return ResultHelpers.GetDriverResult(operationStatus.SummaryOperationResult.GetValueOrDefault(), operationStatus.SummaryRebootType.GetValueOrDefault(), operationStatus.LastErrorCodeOnFatalFailure, CreateSummaryLogMsg(operationStatus));
    }

    private static void NotifyAboutInfFilesUninstallationProgress(IInfFile installedInfFile)
    {
      // A null entry throws here, which stops the loop before later INFs are uninstalled. RunAsync
      // then rethrows it as a DriverOperationException.
      if (installedInfFile == null)
      {
        throw new ArgumentNullException(nameof(installedInfFile));
      }

      Logger.Message($"Uninstalling \"{installedInfFile.InfFilePath}\".");
      Logger.LogInstallationDetail(Lang.DriverUninstall_UninstallSpecificInfFileMessage, installedInfFile.InfFilePath);
    }

    private static void ReactOnOperationResultForMultipleInfsUninstall(IInfFile infFile, DriverResult result)
    {
      // Any result other than Success is logged as an error.
      if (result.OperationResult == OperationResult.Success)
      {
        Logger.Message($"Successful uninstallation of \"{infFile.InfFilePath}\".");
        Logger.LogInstallationDetail(Lang.DriverUninstall_UninstallationResultSuccessMessage, infFile.InfFilePath);
      }
      else
      {
        Logger.Error($"Problems with uninstallation of \"{infFile.InfFilePath}\".");
        Logger.LogInstallationDetail(Lang.DriverUninstall_UninstallationResultFailMessage, infFile.InfFilePath);
      }
    }

    private static string CreateSummaryLogMsg(InfOperationsSummary infOperationInfo)
    {
      if (infOperationInfo.AllOperationsSucceeded)
      {
        return "Installation was successful.";
      }

      // A failure without a recorded error code gets a generic message.
      if (infOperationInfo.LastErrorCodeOnFatalFailure == null)
      {
        return "Something went wrong during driver uninstallation. Details: Unknown error.";
      }

      // Win32Exception turns the stored Win32 error code into the system's message text.
      return "Something went wrong during driver uninstallation. Details: " + new Win32Exception(infOperationInfo.LastErrorCodeOnFatalFailure.Value).Message + ".";
    }
  }
}
