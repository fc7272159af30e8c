/*
 * User control whose constructor simply loads the XAML layout.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class ErrorStageView : UserControl
    {
        public ErrorStageView()
        {
            InitializeComponent();
        }
    }
}
