using System.ComponentModel;
using Installer.Core.Models.Components;

namespace Installer.Models.StageHelpers
{
	/// <summary>
	/// One entry of the update stage's component list: a core extras component (or a
	/// BlankComponent for an entry with nothing of its own to install) with the texts, order and
	/// selection the list shows.
	/// </summary>
	public class Component : INotifyPropertyChanged
	{
		private readonly ExtrasComponent _component;
		private string _name;
		private string _groupName;
		private string _link;
		private string _version;
		private string _existingVersion;
		private int _sequence;
		private bool _isSelected;
		private bool _isCheckboxBlocked;

		/// <summary>
		/// The versions start as the component's own (the package's and the installed one); both
		/// are null when the component cannot tell them.
		/// </summary>
		public Component(ExtrasComponent component)
		{
			_component = component;
			_version = component?.CurrentVersion?.ToString();
			_existingVersion = component?.AlreadyInstalledVersion?.ToString();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get => _name;
			set
			{
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		/// <summary>
		/// The group's main component is the one whose Name equals its GroupName.
		/// </summary>
		public string GroupName
		{
			get => _groupName;
			set
			{
				_groupName = value;
				OnPropertyChanged(nameof(GroupName));
			}
		}

		public string Link
		{
			get => _link;
			set
			{
				_link = value;
				OnPropertyChanged(nameof(Link));
			}
		}

		public string Version
		{
			get => _version;
			set
			{
				_version = value;
				OnPropertyChanged(nameof(Version));
			}
		}

		public string ExistingVersion
		{
			get => _existingVersion;
			set
			{
				_existingVersion = value;
				OnPropertyChanged(nameof(ExistingVersion));
			}
		}

		/// <summary>
		/// Position in the list; lower comes first.
		/// </summary>
		public int Sequence
		{
			get => _sequence;
			set
			{
				_sequence = value;
				OnPropertyChanged(nameof(Sequence));
			}
		}

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				_isSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		/// <summary>
		/// True when the user may not untick the entry.
		/// </summary>
		public bool IsCheckboxBlocked
		{
			get => _isCheckboxBlocked;
			set
			{
				_isCheckboxBlocked = value;
				OnPropertyChanged(nameof(IsCheckboxBlocked));
			}
		}

		/// <summary>
		/// Runs the wrapped component's installation; true when it succeeded.
		/// </summary>
		public bool RunInstallation() => _component.RunInstallation();

		/// <summary>
		/// True when the wrapped component is a T, e.g. Is&lt;MsiPackageComponent&gt;().
		/// </summary>
		public bool Is<T>() => _component is T;

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
