/*
 * Drives the start window. When the window loads, it starts the background video unless the
 * platform is low performance, and it runs a task that obtains the MainWindowViewModel singleton.
 * Beginning installation awaits that same task, makes the result the main window's DataContext,
 * shows the main window and closes every inactive window. The load command has to run first,
 * because the task is created unstarted.
 */
using Installer.MVVM.Common;
using Installer.Utilities;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Installer.ViewModels
{
    public class StartWindowViewModel : IDisposable
    {
        private bool _disposedValue;

        #region Constructors
        public StartWindowViewModel()
        {
            CloseAppCmd = new RelayCommand(CloseApp);
            BeginInstallationAsyncCmd = new AsyncCommand(BeginInstallationAsync);
            WindowLoadedAsyncCmd = new AsyncCommand(PrepareMainWindowViewModelAsync);
        }

        /// <summary>
        /// Created cold and started only in PrepareMainWindowViewModelAsync. Starting a task twice
        /// throws InvalidOperationException, so a second run of the load command would throw there.
        /// </summary>
        private readonly Task<MainWindowViewModel> _prepareNextWindowTask = new Task<MainWindowViewModel>(() =>
        {
            return SingletonBase<MainWindowViewModel>.Instance;
        });
        #endregion

        #region Public Properties
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public IRelayCommand CloseAppCmd { get; private set; }
        public IAsyncCommand BeginInstallationAsyncCmd { get; private set; }
        public IAsyncCommand WindowLoadedAsyncCmd { get; private set; }
        #endregion

        #region Private Methods
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _prepareNextWindowTask.Dispose();
                }
                _disposedValue = true;
            }
        }
        private static void CloseApp()
        {
            AppShutdownManager.CloseApp(cleanUp: true, exitCode: Core.Models.Enums.WinExitCodes.CLOSED_BY_USER);
        }

        private async Task PrepareMainWindowViewModelAsync()
        {
            if (!SingletonBase<GeneralViewModel>.Instance.LowPerformancePlatform)
            {
                SingletonBase<GeneralViewModel>.Instance.MediaPlayerOfBackground.Play();
            }

            _prepareNextWindowTask.Start();
            await _prepareNextWindowTask.ConfigureAwait(false);
        }
        private async Task BeginInstallationAsync()
        {
            // Awaiting an unstarted task waits until something starts it, so this waits
            // asynchronously until the load command has run. It then resumes on the captured
            // context, where the window calls below are made.
            MainWindowViewModel mainWindowViewModel = await _prepareNextWindowTask;

            App.InstallerMainWindow.DataContext = mainWindowViewModel;
            App.InstallerMainWindow.Show();

            //Close all other windows (when MainWindow is shown, if any other windows appear due to system notification, this code will ensure that they will be closed)
            Application.Current.Windows
                .OfType<Window>().Where(x => !x.IsActive)
                .ToList().ForEach(win => win?.Close());
        }
        #endregion
    }
}
