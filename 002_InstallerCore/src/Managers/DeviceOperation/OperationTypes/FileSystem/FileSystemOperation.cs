/*
 * Shared base holding the required destination path and the error policy. IgnoreErrors defaults to
 * false, so StopOnErrors is true and failures are fatal. RebootType is always NoReboot.
 */
using System;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.FileSystem
{
	public abstract class FileSystemOperation : DriverOperation
	{
		public bool IgnoreErrors { get; set; }
		protected bool StopOnErrors => !IgnoreErrors;
		protected string DestinationPath { get; }

		protected RebootType RebootType => RebootType.NoReboot;

		protected FileSystemOperation(string destinationPath)
		{
			DestinationPath = destinationPath ?? throw new ArgumentNullException(nameof(destinationPath));
		}
	}
}
