/*
 * Base for copying a whole folder. RunAsync checks that the source folder exists, awaits the
 * subclass's CopyFolderAsync, and turns exceptions into failure results whose severity depends on
 * IgnoreErrors. VerifyOperationResults rechecks only that the destination folder exists. Undo
 * deletes the destination folder with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder
{
	public abstract class CopyFolderOperation : FolderOperation, IReversibleOperationOnFailure,
		IReversibleOperationOnUninstall, IVerifiableOperation
	{
		private readonly string _sourcePath;
		/// <summary>
		/// It has no setter, so it keeps its default of false.
		/// </summary>
		public bool DisallowToRunAsReverse { get; }

		protected CopyFolderOperation(string sourcePath, string destinationPath)
			: base(destinationPath)
		{
			_sourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
		}

		protected DirectoryInfo SourceDirectory => new DirectoryInfo(_sourcePath);
		protected DirectoryInfo DestinationDirectory => new DirectoryInfo(DestinationPath);

		public override async Task<IOperationResult> RunAsync()
		{
			if (!SourceDirectory.Exists)
			{
				string errorMessage = $"The '{SourceDirectory}' source directory doesn't exist.";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				// A missing source folder is reported as a result rather than thrown, and
				// OperationHasBeenExecuted stays false.
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}

			try
			{
				await CopyFolderAsync().ConfigureAwait(false);
				// This is set only after the copy completed without throwing.
				OperationHasBeenExecuted = true;
				return ResultHelpers.GetGeneralResult(OperationResult.Success,
					RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				string errorMessage = $"Problem with copying the {SourceDirectory.FullName} folder. " +
				                      $"Reason: {exception.Message}.";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public IList<DriverOperation> GetReverseOperations()
		{
			return new List<DriverOperation>
			{
				new DeleteFolderOperation(DestinationPath, deleteFolderIfNotEmpty: true)
			};
		}

		public void VerifyOperationResults()
		{
			DestinationDirectory.Refresh();
			// The cached FileInfo state is refreshed before Exists is read. A missing folder
			// throws only when StopOnErrors is true.
			if (!DestinationDirectory.Exists && StopOnErrors)
			{
				throw new DriverOperationException(
					$"The '{_sourcePath}' file did not copy successfully to '{DestinationPath}'.");
			}
		}

		protected abstract Task CopyFolderAsync();
	}
}
