/*
 * User control whose constructor only builds its XAML layout.
 */
using System.Windows.Controls;
using Installer.Utilities;

namespace Installer.Views.InstallationStages
{
    public partial class UninstallStage : UserControl
    {
        public UninstallStage()
        {
            InitializeComponent();
        }
    }
}
