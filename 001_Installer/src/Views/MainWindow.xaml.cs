using System.Windows;

namespace Installer.Views
{
    /// <summary>
    /// The installer's main window: it shows the current installation stage. Its data context is
    /// set by whoever shows it (StartWindowViewModel, AutoInstallMode).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
