/*
 * Base for copying a single file. RunAsync first checks that the source exists, then awaits the
 * subclass's CopyFileAsync and turns any exception into a failure result. That failure is fatal
 * unless IgnoreErrors is set. After a successful run, VerifyOperationResults rechecks that the
 * destination exists on disk. GetReverseOperations undoes the step by deleting the destination
 * path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	public abstract class CopyFileOperation : FileOperation, IReversibleOperationOnFailure,
		IReversibleOperationOnUninstall, IVerifiableOperation
	{
		private readonly string _sourcePath;
		public bool DisallowToRunAsReverse { get; set; }

		protected CopyFileOperation(string sourcePath, string destinationPath)
			: base(destinationPath)
		{
			_sourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
		}

		/// <summary>
		/// Each access builds a fresh FileInfo, so Exists reflects the disk at that moment rather
		/// than a value cached earlier.
		/// </summary>
		protected FileInfo SourceFile => new FileInfo(_sourcePath);
		protected FileInfo DestinationFile => new FileInfo(DestinationPath);

		public IList<DriverOperation> GetReverseOperations()
		{
			// Undo is a single delete of the destination path. No earlier content of that path is
			// kept or restored.
			return new List<DriverOperation> { new DeleteFileOperation(DestinationPath) };
		}

		public override async Task<IOperationResult> RunAsync()
		{
			if (!SourceFile.Exists)
			{
				// A missing source is reported as a result rather than thrown, and
				// OperationHasBeenExecuted stays false.
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				string errorMessage = $"The '{_sourcePath}' source file doesn't exist.";
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}

			try
			{
				await CopyFileAsync().ConfigureAwait(false);
				// This is set only once the subclass copy finished without throwing.
				OperationHasBeenExecuted = true;
				return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				string errorMessage = $"Problem with copying of the '{_sourcePath}' file. " +
				                      $"Reason: {exception.Message}. {exception.Message}";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public void VerifyOperationResults()
		{
			DestinationFile.Refresh();
			// A missing destination throws only when StopOnErrors is true. With IgnoreErrors set,
			// verification passes silently.
			if (!DestinationFile.Exists && StopOnErrors)
			{
				throw new DriverOperationException(
					string.Format(CultureInfo.InvariantCulture,
						"The '{0}' file did not copy successfully to '{1}'.",
						SourceFile,
						DestinationFile));
			}
		}

		protected abstract Task CopyFileAsync();
	}
}
