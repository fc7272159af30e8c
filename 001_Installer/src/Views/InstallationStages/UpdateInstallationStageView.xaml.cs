using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class UpdateInstallationStageView : UserControl
    {
        public UpdateInstallationStageView()
        {
            // Update stage view. The component list and commands come through its bindings.
            InitializeComponent();
        }
    }
}
