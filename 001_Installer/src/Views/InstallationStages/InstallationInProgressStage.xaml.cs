/*
 * User control whose constructor only builds its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class InstallationInProgressStage : UserControl
    {
        public InstallationInProgressStage()
        {
            InitializeComponent();
        }
    }
}
