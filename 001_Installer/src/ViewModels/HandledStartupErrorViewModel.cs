/*
 * Backs a startup error window: the header and description come from the given
 * HandledStartupErrorModel and are written back to it, and both close commands exit the app with
 * ERROR without clean-up.
 */
using Installer.Core.Models.Enums;
using Installer.Models;
using Installer.MVVM.Common;
using Installer.Utilities;
using System.ComponentModel;

namespace Installer.ViewModels
{
    public class HandledStartupErrorViewModel
    {
        private readonly HandledStartupErrorModel _errorModel;
        /// <summary>
        /// The model is stored as given and the text properties read and write it directly, so a
        /// null model makes them throw NullReferenceException.
        /// </summary>
        public HandledStartupErrorViewModel(HandledStartupErrorModel errorModel)
        {
            _errorModel = errorModel;

            // The close button and OK do the same thing: exit with ERROR, without cleaning up the
            // temporary folders.
            CloseAppCmd = new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: false, exitCode: WinExitCodes.ERROR));
            OkCmd = new RelayCommand(() => AppShutdownManager.CloseApp(cleanUp: false, exitCode: WinExitCodes.ERROR));
        }

        public IRelayCommand CloseAppCmd { get; }
        public IRelayCommand OkCmd { get; }

        /// <summary>
        /// The setter changes the shared model itself before notifying, so any other holder of that
        /// model sees the new header.
        /// </summary>
        public string HeaderText
        {
            get => _errorModel.Header;
            set
            {
                _errorModel.Header = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }
        public string DescriptionText
        {
            get => _errorModel.Description;
            set
            {
                _errorModel.Description = value;
                OnPropertyChanged(nameof(DescriptionText));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
