/*
 * WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    public partial class ConsentStage : UserControl
    {
        public ConsentStage()
        {
            InitializeComponent();
        }
    }
}
