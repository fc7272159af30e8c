/*
 * Deletes a folder with all its contents after copying it to a temp backup held in
 * _directoryBackup. RunAsync skips the delete when the folder still holds files and deleting
 * non-empty folders is turned off. GetReverseOperations copies the backup back into the deleted
 * folder's parent. RemoveBackups deletes the backup tree, so it should run only once undo is no
 * longer needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Microsoft.VisualBasic.FileIO;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder
{
	public class DeleteFolderOperation : FolderOperation, IReversibleOperationWhichCreatesBackup,
		IReversibleOperationOnFailure, IVerifiableOperation
	{
		/// <summary>
		/// This defaults to true. When it is false, a folder with a file at any depth is left
		/// alone, and the run still reports Success without marking the step executed.
		/// </summary>
		private readonly bool _deleteFolderIfNotEmpty;
		/// <summary>
		/// Null until a backup is made; null means undo yields an empty list.
		/// </summary>
		private DirectoryInfo _directoryBackup;

		public DeleteFolderOperation(string destinationPath, bool deleteFolderIfNotEmpty = true)
			: base(destinationPath)
		{
			_deleteFolderIfNotEmpty = deleteFolderIfNotEmpty;
		}

		public bool DisallowToRunAsReverse { get; }

		public override string OperationUiDescription =>
			string.Format(
				System.Globalization.CultureInfo.InvariantCulture,
				Resources.Languages.Lang.OperationExecutor_DeleteFolderDescription,
				DestinationPath);

		public override string OperationLoggerDescription => "Delete \"" + DestinationPath + "\" folder";

		private DirectoryInfo FolderToDelete => new DirectoryInfo(DestinationPath);

		public override async Task<IOperationResult> RunAsync()
		{
			// An absent folder counts as success, with no backup taken.
			if (!FolderToDelete.Exists)
			{
				return ResultHelpers.GetGeneralResult(
					OperationResult.Success,
					RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}

			try
			{
				// Files in subfolders are counted too; a folder holding just empty
				// subfolders counts as empty.
				if (DestinationFolderIsEmpty() || _deleteFolderIfNotEmpty)
				{
					await DeleteFolderAsync().ConfigureAwait(false);
					// With IgnoreErrors set, DeleteFolderAsync swallows backup or delete failures,
					// so this line still runs and the run reports Success.
					OperationHasBeenExecuted = true;
				}

				return ResultHelpers.GetGeneralResult(
					OperationResult.Success,
					RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				string errorMessage = $"Problem with deleting the '{FolderToDelete.FullName}' folder. " +
				                      $"Reason: {exception.Message}.";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public void VerifyOperationResults()
		{
			FolderToDelete.Refresh();
			// This throws even with IgnoreErrors set. It also throws when the folder was kept
			// because it held files and _deleteFolderIfNotEmpty was false.
			if (FolderToDelete.Exists)
			{
				throw new DriverOperationException(
					$"The {DestinationPath} folder still exists (it should be deleted).");
			}
		}

		public IList<DriverOperation> GetReverseOperations()
		{
			var operations = new List<DriverOperation>();
			// A root folder has no Parent, so no undo is offered for it.
			if (_directoryBackup != null && FolderToDelete.Parent != null)
			{
				operations.Add(new CopyFolderIfNewerOperation(_directoryBackup.FullName, FolderToDelete.Parent.FullName));
			}

			return operations;
		}

		public void RemoveBackups()
		{
			if (_directoryBackup == null || !_directoryBackup.Exists)
			{
				return;
			}

			try
			{
				// Removes the whole backup tree. Failures are only logged, so cleanup never fails
				// its caller.
				Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(
					_directoryBackup.FullName,
					DeleteDirectoryOption.DeleteAllContents);
			}
			catch (Exception exception)
			{
				Logger.Warning(
					$"Problem with deleting the {DestinationPath} backup folder. Reason: {exception.Message}.");
			}
		}

		private async Task DeleteFolderAsync()
		{
			try
			{
				// The backup must succeed before anything is deleted; if it throws, the delete is
				// skipped.
				await CreateBackupOfDeletedFolderAsync().ConfigureAwait(false);
				await Task
					.Run(() => Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(DestinationPath,
						DeleteDirectoryOption.DeleteAllContents))
					.ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// Without StopOnErrors the exception is dropped, and the caller treats the step as
				// done.
				if (StopOnErrors)
				{
					throw new DriverOperationException(
						$"Problem with deleting the {DestinationPath} folder. Reason: {exception.Message}.", exception);
				}
			}
		}

		private bool DestinationFolderIsEmpty()
		{
			// Any stops at the first file found, so a large folder is not walked in full.
			return !FolderToDelete.EnumerateFiles("*", System.IO.SearchOption.AllDirectories).Any();
		}

		private async Task CreateBackupOfDeletedFolderAsync()
		{
			try
			{
				_directoryBackup = await TempFolderManagementUtility.Instance.CopyDirectoryToTempSubDirectoryAsync(
						FolderToDelete,
						@"SmartInstallerTestData\InstallationRevertBackup")
					.ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				Logger.Warning(
					$"Problem with creating a backup of the '{DestinationPath}' folder. Reason: {exception.Message}");
				// Rethrown so that DeleteFolderAsync skips the delete and applies its own error
				// policy.
				throw;
			}
		}
	}
}
