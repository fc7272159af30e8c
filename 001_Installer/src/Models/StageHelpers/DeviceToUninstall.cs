using System.ComponentModel;
using Installer.Core.Models;

namespace Installer.Models.StageHelpers
{
	/// <summary>
	/// One entry of the uninstall stage's device checklist: the device with its drivers and whether
	/// the user ticked it.
	/// </summary>
	public class DeviceToUninstall : INotifyPropertyChanged
	{
		private bool _isSelected;

		public DeviceToUninstall(DeviceDataBundle deviceData)
		{
			DeviceData = deviceData;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public DeviceDataBundle DeviceData { get; }

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				_isSelected = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
			}
		}
	}
}
