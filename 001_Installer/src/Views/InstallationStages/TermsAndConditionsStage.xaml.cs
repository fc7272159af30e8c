/*
 * User control; its constructor does nothing except load the markup.
 */
using System.Windows.Controls;

namespace Installer.Views.InstallationStages
{
    /// <summary>
    /// Interaction logic for TermsAndConditionsStage.xaml
    /// </summary>
    public partial class TermsAndConditionsStage : UserControl
    {
        public TermsAndConditionsStage()
        {
            // Creates the element tree described by the XAML file.
            InitializeComponent();
        }
    }
}
