namespace Installer.Services.CustomDialogService
{
	// Define an interface for a generic dialog service capable of 
	// showing a dialog box for the specified viewmodel and returning 
	// the dialog's result to be called from viewmodel
	public interface ICustomDialogService
	{
		/// <summary>
		/// Pairs a viewmodel type with the view type shown for it.
		/// </summary>
		void Register<TViewModel, TView>()
			where TViewModel : ICustomDialogClose
			where TView : ICustomDialog;

		/// <summary>
		/// Returns the dialog's result: true, false or null.
		/// </summary>
		bool? ShowDialog<TViewModel>(TViewModel viewModel)
			where TViewModel : ICustomDialogClose;
	}
}
