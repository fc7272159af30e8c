using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class PreparingDriversStage : UserControl
    {
        public PreparingDriversStage()
        {
            // Preparing-drivers stage view. The checks' progress comes through its bindings.
            InitializeComponent();
        }
    }
}
