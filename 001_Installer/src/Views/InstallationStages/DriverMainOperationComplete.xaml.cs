/*
 * User control; the constructor's only job is loading the markup.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for DriverMainOperationComplete.xaml
    /// </summary>
    public partial class DriverMainOperationComplete : UserControl
    {
        public DriverMainOperationComplete()
        {
            // Named XAML elements exist only after this call returns.
            InitializeComponent();
        }
    }
}
