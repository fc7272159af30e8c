using System.Windows;
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for StartStage.xaml
    /// </summary>
    public partial class StartStage : UserControl
    {
        public StartStage()
        {
            // Loads the markup. Any data context comes from the hosting window or from bindings.
            InitializeComponent();
        }
    }
}
