/*
 * User control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class StartOverInstallationStage : UserControl
    {
        public StartOverInstallationStage()
        {
            InitializeComponent();
        }
    }
}
