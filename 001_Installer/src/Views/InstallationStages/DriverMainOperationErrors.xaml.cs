/*
 * WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for DriverMainOperationErrors.xaml
    /// </summary>
    public partial class DriverMainOperationErrors : UserControl
    {
        public DriverMainOperationErrors()
        {
            // Builds the declared element tree before anything can use it.
            InitializeComponent();
        }
    }
}
