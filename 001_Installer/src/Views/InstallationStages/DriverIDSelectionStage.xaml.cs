/*
 * User control whose constructor does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for DriverIDSelectionStage.xaml
    /// </summary>
    public partial class DriverIDSelectionStage : UserControl
    {
        public DriverIDSelectionStage()
        {
            // Builds the element tree declared in the XAML markup.
            InitializeComponent();
        }
    }
}
