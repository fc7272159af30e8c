/*
 * Code-behind for a user control defined in XAML; the constructor only loads that markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Installer.Views.Animations
{
    public partial class ThreeDotsAnimation : UserControl
    {
        public ThreeDotsAnimation()
        {
            InitializeComponent();
        }
    }
}
