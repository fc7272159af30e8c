/*
 * WPF user control; the constructor just loads the layout from XAML.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for PreProtectorBrokenStage.xaml
    /// </summary>
    public partial class PreProtectorBrokenStage : UserControl
    {
        public PreProtectorBrokenStage()
        {
            // Named elements in the markup are usable only after this call.
            InitializeComponent();
        }
    }
}
