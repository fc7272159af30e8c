/*
 * Window whose XAML bindings resolve against a StartWindowViewModel.
 */
using System.Windows;
using Installer.ViewModels;

namespace Installer.Views
{
    public partial class StartWindow : Window
    {
        public StartWindow()
        {
            InitializeComponent();
            // Each window instance gets its own new view model.
            DataContext = new StartWindowViewModel();
        }
    }
}
