using System;

namespace Installer.Services.CustomDialogService
{
	// Define a way for a viewmodel to request closing of its dialog box
	public interface ICustomDialogClose
	{
		/// <summary>
		/// The viewmodel raises this to close its dialog without holding a window reference.
		/// </summary>
		event EventHandler<CustomDialogClosedEventArgs> CloseRequested;
	}
}
