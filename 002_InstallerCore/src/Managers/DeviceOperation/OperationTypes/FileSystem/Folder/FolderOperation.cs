namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem.Folder
{
	/// <summary>
	/// Common base for folder steps.
	/// </summary>
	public abstract class FolderOperation : FileSystemOperation
	{
		protected FolderOperation(string destinationPath)
			: base(destinationPath)
		{
		}
	}
}
