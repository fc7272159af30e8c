using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// Tells the user why a start-up check stopped the program. AppStartupOperationManager shows it
    /// with a HandledStartupErrorViewModel as its data context.
    /// </summary>
    public partial class HandledStartupErrorWindow : Window
    {
        public HandledStartupErrorWindow()
        {
            InitializeComponent();
        }
    }
}
