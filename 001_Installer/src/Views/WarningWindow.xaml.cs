/*
 * Window usable wherever an ICustomDialog is expected; its constructor only loads the XAML layout.
 */
using System.Windows;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Services.CustomDialogService;

namespace Installer.Views
{
    public partial class WarningWindow : Window, ICustomDialog
    {
        public WarningWindow()
        {
            InitializeComponent();
        }
    }
}
