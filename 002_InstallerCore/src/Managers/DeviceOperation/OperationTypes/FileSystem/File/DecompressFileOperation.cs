/*
 * Extracts an archive into a destination folder as a reversible installer step. RunAsync checks
 * that the archive exists, then DecompressFileAsync checks the extension, copies every file the
 * extraction will replace to a temp backup folder, and extracts with overwrite. Two fields carry
 * state from the run to undo: the backups dictionary and the started flag. GetReverseOperations
 * reopens the archive and, for each entry, restores the backup or deletes the extracted file. It
 * must therefore be called after RunAsync, while the source archive still exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using ZipFile = System.IO.Compression.ZipFile;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	/// <summary>
	/// Extracts a zip archive into the destination folder; undo deletes each extracted file and
	/// puts back the files that the extraction replaced.
	/// </summary>
	public class DecompressFileOperation : FileOperation, IReversibleOperationOnFailure,
		IReversibleOperationOnUninstall, IVerifiableOperation
	{
		/// <summary>
		/// Compared case-insensitively with the extension minus its dot, so "Drivers.ZIP" gives
		/// "ZIP", which matches "zip".
		/// </summary>
		private static readonly string[] SupportedExtensions = { "zip", "cab" };

		private readonly string _sourcePath;
		/// <summary>
		/// Reset at the start of each run and set only after all backups are taken. While it is
		/// false, undo returns an empty list, so a run that failed before extraction undoes
		/// nothing.
		/// </summary>
		private bool _decompressionStarted;
		/// <summary>
		/// Keyed by the destination path built from the destination folder and the entry name. The
		/// value is that file's temp copy. The reverse step rebuilds the same key the same way.
		/// </summary>
		private readonly Dictionary<string, FileInfo> _replacedFilesBackups = new Dictionary<string, FileInfo>();
		/// <summary>
		/// It has no setter, so it keeps its default of false.
		/// </summary>
		public bool DisallowToRunAsReverse { get; }

		public DecompressFileOperation(string sourcePath, string destinationPath)
			: base(destinationPath)
		{
			_sourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
		}

		public override string OperationUiDescription =>
			string.Format(
				System.Globalization.CultureInfo.InvariantCulture,
				Resources.Languages.Lang.OperationExecutor_DecompressFileDescription,
				SourceArchive.FullName,
				DestinationPath);

		public override string OperationLoggerDescription =>
			"Decompress \"" + SourceArchive?.FullName + "\" file to \"" + DestinationPath + "\"";

		private FileInfo SourceArchive => new FileInfo(_sourcePath);

		public override async Task<IOperationResult> RunAsync()
		{
			// Only the flag is reset; entries from an earlier run stay in the backups dictionary
			// until the same key is written again.
			_decompressionStarted = false;
			if (!SourceArchive.Exists)
			{
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot,
					"The '" + SourceArchive.FullName + "' archive doesn't exist.");
			}

			try
			{
				// With IgnoreErrors set, a failed backup or extraction is swallowed inside
				// DecompressFileAsync, so this still marks the step executed and reports Success.
				// An unsupported extension throws outside that inner catch and lands in the catch
				// below.
				await DecompressFileAsync().ConfigureAwait(false);
				OperationHasBeenExecuted = true;
				return ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType,
					DriverOperation.LoggerMessageOnSuccess);
			}
			catch (Exception exception)
			{
				string errorMessage = $"Problem with decompressing the '{SourceArchive.FullName}' file. " +
				                      $"Reason: {exception.Message}.";
				var procedureResult = StopOnErrors ? OperationResult.FatalFailure : OperationResult.FailureButContinue;
				return ResultHelpers.GetGeneralResult(procedureResult, RebootType.NoReboot, errorMessage);
			}
		}

		public void VerifyOperationResults()
		{
			var destinationDirectory = new DirectoryInfo(DestinationPath);
			// Only the folder's existence is checked, not whether any entry was extracted into it.
			if (!destinationDirectory.Exists && StopOnErrors)
			{
				throw new DriverOperationException("The destination path '" + DestinationPath +
				                                   "' for the decompressed archive doesn't exist.");
			}
		}

		public IList<DriverOperation> GetReverseOperations()
		{
			var operations = new List<DriverOperation>();
			if (!_decompressionStarted)
			{
				return operations;
			}

			var destinationDirectory = new DirectoryInfo(DestinationPath);
			// The archive is reopened here, so building undo fails if it was moved or deleted
			// after the run.
			using (ZipArchive archive = ZipFile.Open(SourceArchive.FullName, ZipArchiveMode.Read))
			{
				foreach (ZipArchiveEntry archivedFile in archive.Entries)
				{
					// For destination "C:\Drv" and entry "bin/a.sys", this gives the same path
					// string the backup loop used as a key. A folder entry yields a path that is
					// not a file, so its DeleteFileOperation finds nothing and reports Success.
					string filePath = Path.Combine(destinationDirectory.FullName, archivedFile.FullName);
					// An entry that replaced an existing file gets its backup copied back with
					// overwrite. An entry that created a new file gets that file deleted.
					operations.Add(_replacedFilesBackups.TryGetValue(filePath, out FileInfo backup)
						? new CopyFileOverwriteOperation(backup.FullName, filePath)
						: new DeleteFileOperation(filePath));
				}

				return operations;
			}
		}

		private static bool IsSupportedArchiveFile(FileInfo file)
		{
			return SupportedExtensions.Any(supportedExtension =>
				file.Extension.TrimStart('.').Equals(supportedExtension, StringComparison.OrdinalIgnoreCase));
		}

		private async Task DecompressFileAsync()
		{
			// This throw happens before the inner try, so IgnoreErrors does not suppress it;
			// RunAsync turns it into a failure result.
			if (!IsSupportedArchiveFile(SourceArchive))
			{
				throw new DriverOperationException("The " + SourceArchive.FullName +
				                                   " file is not a supported extractable archive.");
			}

			var destinationDirectory = new DirectoryInfo(DestinationPath);
			try
			{
				// Files that the extraction replaces are backed up first, each entry's folder
				// apart, so undo can put them back.
				using (ZipArchive archive = ZipFile.OpenRead(SourceArchive.FullName))
				{
					foreach (ZipArchiveEntry archivedFile in archive.Entries)
					{
						string filePath = Path.Combine(destinationDirectory.FullName, archivedFile.FullName);
						// File.Exists is false for folder entries and for files not yet present,
						// so only real overwrites are backed up.
						if (System.IO.File.Exists(filePath))
						{
							// A root-level entry such as "a.sys" has an empty directory name, so
							// its backup goes straight into the fixed backup folder.
							_replacedFilesBackups[filePath] = TempFolderManagementUtility.Instance.CopyFileToTempSubDirectory(new FileInfo(filePath),
								Path.Combine(@"SmartInstallerTestData\DecompressionBackup", Path.GetDirectoryName(archivedFile.FullName) ?? string.Empty));
						}
					}
				}

				// The flag is set before extraction, so a partly finished extraction that throws
				// is still undone entry by entry.
				_decompressionStarted = true;
				// Existing files are replaced rather than causing an error, which is why they were
				// backed up first.
				await Task.Run(() => ZipFile.ExtractToDirectory(SourceArchive.FullName, destinationDirectory.FullName,
					overwriteFiles: true)).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// With IgnoreErrors set, the failure is dropped. If the backups themselves failed,
				// the flag is still false and undo yields nothing.
				if (StopOnErrors)
				{
					throw new DriverOperationException(
						"Problem with extracting the " + SourceArchive.FullName + " archive. " +
						"Reason: " + exception.Message + ".", exception);
				}
			}
		}
	}
}
