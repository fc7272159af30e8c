/*
 * Common base for single-file operations, adding nothing to FileSystemOperation.
 */
namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.File
{
	public abstract class FileOperation : FileSystemOperation
	{
		protected FileOperation(string destinationPath)
			: base(destinationPath)
		{
		}
	}
}
