/*
 * Copies one file over its destination only when the copy is newer. The blocking CopyTo extension
 * call runs on a thread-pool thread with the CopyOnlyIfNewer option. The existence check, the
 * result mapping, verification and undo all come from CopyFileOperation, which awaits
 * CopyFileAsync from RunAsync.
 */
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Extensions;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	public class CopyFileIfNewerOperation : CopyFileOperation
	{
		public CopyFileIfNewerOperation(string sourcePath, string destinationPath)
			: base(sourcePath, destinationPath)
		{
		}

		/// <summary>
		/// The UI text fills the localized template with the source and destination FileInfo
		/// values.
		/// </summary>
		public override string OperationUiDescription =>
			string.Format(
				CultureInfo.InvariantCulture,
				Lang.OperationExecutor_CopyFileIfNewerDescription,
				SourceFile,
				DestinationFile);

		public override string OperationLoggerDescription =>
			$"Copy \"{SourceFile}\" file (if newer) to \"{DestinationPath}\"";

		protected override Task CopyFileAsync()
		{
			return Task.Run(() =>
			{
				SourceFile.CopyTo(DestinationFile, FileOperationsExtensions.CopyOption.CopyOnlyIfNewer);
				DestinationFile.Refresh();
			});
		}
	}
}
