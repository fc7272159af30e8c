/*
 * Mirrors the Window members that a dialog service uses, so that a Window subclass declaring this
 * interface can be given a data context, owner and position, then shown modally and closed through
 * it.
 */
using System.Windows;

namespace Installer.Services.CustomDialogService
{
	// Define an interface for dialog box
	public interface ICustomDialog
	{
		object DataContext { get; set; }
		bool? DialogResult { get; set; }
		Window Owner { get; set; }

		double Top { get; set; }
		double Left { get; set; }
		WindowStartupLocation WindowStartupLocation { get; set; }

		void Close();
		bool? ShowDialog();
	}
}
