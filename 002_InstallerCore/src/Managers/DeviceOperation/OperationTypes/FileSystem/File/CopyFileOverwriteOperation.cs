/*
 * Copies one file over any existing destination. The blocking CopyTo extension call runs on a
 * thread-pool thread with the Overwrite option. Checks, results, verification and undo come from
 * CopyFileOperation.
 */
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Extensions;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	public class CopyFileOverwriteOperation : CopyFileOperation
	{
		public CopyFileOverwriteOperation(string sourcePath, string destinationPath)
			: base(sourcePath, destinationPath)
		{
		}

		public override string OperationUiDescription =>
			string.Format(
				CultureInfo.InvariantCulture,
				Lang.OperationExecutor_CopyFileOverwriteDescription,
				SourceFile,
				DestinationFile);

		public override string OperationLoggerDescription =>
			$"Copy \"{SourceFile}\" file (overwrite) to \"{DestinationPath}\"";

		protected override Task CopyFileAsync()
		{
			// Any exception from the copy surfaces through the returned task into the base
			// RunAsync's catch.
			return Task.Run(() => SourceFile.CopyTo(DestinationFile, FileOperationsExtensions.CopyOption.Overwrite));
		}
	}
}
