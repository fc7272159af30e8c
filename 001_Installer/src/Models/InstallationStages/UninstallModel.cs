/*
 * Uninstall stage state: visibility flags for the message and the device selection, a description,
 * and an observable list of devices so that bound views follow changes to it.
 */
using System.Collections.ObjectModel;
using Installer.Models.StageHelpers;

namespace Installer.Models.InstallationStages
{
	public class UninstallModel
	{
		public bool IsUninstallMessageVisible { get; set; }
		public bool IsSelectionOfDevicesVisible { get; set; }
		public string UninstallDescription { get; set; }
		public ObservableCollection<DeviceToUninstall> AvailableDevicesToUninstall { get; set; }
	}
}
