/*
 * Copies a folder tree, overwriting existing files. The CopyDirectoryWithContentTo extension runs
 * on a thread-pool thread with the Overwrite option. Checks, results, verification and undo come
 * from CopyFolderOperation.
 */
using System.Globalization;
using System.Threading.Tasks;
using Installer.Core.Extensions;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder
{
	public class CopyFolderOverwriteOperation : CopyFolderOperation
	{
		public CopyFolderOverwriteOperation(string sourcePath, string destinationPath)
			: base(sourcePath, destinationPath)
		{
		}

		public override string OperationUiDescription =>
			string.Format(
				CultureInfo.InvariantCulture,
				Lang.OperationExecutor_CopyFolderOverwriteDescription,
				SourceDirectory,
				DestinationPath);

		public override string OperationLoggerDescription =>
			$"Copy folder (overwrite) \"{SourceDirectory}\" to \"{DestinationPath}\"";

		protected override Task CopyFolderAsync()
		{
			// Any exception surfaces through the returned task into the base RunAsync's catch.
			return Task.Run(() => SourceDirectory.CopyDirectoryWithContentTo(
				DestinationDirectory,
				FileOperationsExtensions.CopyOption.Overwrite));
		}
	}
}
