/*
 * Deletes one file after copying it to a temp backup, keeping the backup in _backupFile. RunAsync
 * takes the backup, then deletes the file, and reports failure if either step throws.
 * GetReverseOperations turns the backup into a restore copy followed by a removal of the parent
 * folder if it holds no files. RemoveBackups deletes the temp copy, so it belongs after undo is no
 * longer needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	public class DeleteFileOperation : FileOperation, IReversibleOperationWhichCreatesBackup,
		IReversibleOperationOnFailure, IVerifiableOperation
	{
		/// <summary>
		/// Null until a backup succeeds; null means undo has nothing to restore.
		/// </summary>
		private FileInfo _backupFile;
		public bool DisallowToRunAsReverse { get; }

		public DeleteFileOperation(string destinationPath)
			: base(destinationPath)
		{
		}

		public override string OperationUiDescription =>
			string.Format(
				CultureInfo.InvariantCulture,
				Lang.OperationExecutor_DeleteFileDescription,
				DestinationPath);

		public override string OperationLoggerDescription => "Delete \"" + DestinationPath + "\" file";

		private FileInfo DeletedFile => new FileInfo(DestinationPath);

		public override async Task<IOperationResult> RunAsync()
		{
			// A file that is already absent counts as success. No backup is taken and the step is
			// not marked executed.
			if (!DeletedFile.Exists)
			{
				return ResultHelpers.GetGeneralResult(
					OperationResult.Success,
					RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}

			try
			{
				// The backup comes before the delete. If the backup throws, the file is left in
				// place and a failure result is returned.
				CreateBackupOfDeletedFile();
				await Task.Run(() => DeletedFile.Delete()).ConfigureAwait(false);
				OperationHasBeenExecuted = true;
				return ResultHelpers.GetGeneralResult(
					OperationResult.Success,
					RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				string errorMessage = $"Problem with deleting the {DeletedFile.FullName} file. " +
				                      $"Reason: {exception.Message}.";
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public void VerifyOperationResults()
		{
			if (System.IO.File.Exists(DestinationPath))
			{
				// Unlike the copy steps, this throws even when IgnoreErrors is set.
				throw new DriverOperationException($"The {DestinationPath} file still exists (it should be deleted).");
			}
		}

		public IList<DriverOperation> GetReverseOperations()
		{
			if (_backupFile == null)
			{
				return new List<DriverOperation>();
			}

			// The file is restored first. The folder step uses deleteFolderIfNotEmpty false, so it
			// removes the parent only when no file remains anywhere beneath it.
			return new List<DriverOperation>
			{
				new CopyFileIfNewerOperation(_backupFile.FullName, DeletedFile.FullName),
				new DeleteFolderOperation(DeletedFile.DirectoryName, deleteFolderIfNotEmpty: false)
			};
		}

		public void RemoveBackups()
		{
			if (_backupFile == null ||
			    !_backupFile.Exists)
			{
				return;
			}

			// Undo itself never removes the temp copy; only this call does.
			_backupFile.Delete();
		}

		private void CreateBackupOfDeletedFile()
		{
			try
			{
				_backupFile = TempFolderManagementUtility.Instance.CopyFileToTempSubDirectory(
					DeletedFile,
					@"SmartInstallerTestData\InstallationRevertBackup");
			}
			catch (Exception exception)
			{
				Logger.Warning(
					$"Problem with creating a backup of the '{DestinationPath}' file. Reason: {exception.Message}");
				// Rethrown so that RunAsync's catch reports the failure and the delete is skipped.
				throw;
			}
		}
	}
}
