/*
 * View model for a warning dialog built over a PreProtectionBrokenModel supplied by the caller.
 * Text and button-visibility properties read and write straight through to that model and raise
 * PropertyChanged for the view. Yes and Ok ask for the dialog to close by raising CloseRequested
 * with true and No raises it with false, while Close and Cancel skip the dialog and shut the app
 * down with CLOSED_BY_USER.
 */
using Installer.Core.Resources.Languages;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Services.CustomDialogService;
using System;
using System.ComponentModel;

namespace Installer.ViewModels
{
    public class WarningDialogBoxViewModel : ICustomDialogClose
    {
        #region Properties
        private readonly PreProtectionBrokenModel _customDialogModel;
        #endregion Properties

        public WarningDialogBoxViewModel(PreProtectionBrokenModel dialogModel)
        {
            // Every setter below writes into this model instance.
            _customDialogModel = dialogModel;

            CloseAppCmd = new RelayCommand(() => Utilities.AppShutdownManager.CloseApp(true, Core.Models.Enums.WinExitCodes.CLOSED_BY_USER));

            YesCmd = new RelayCommand(Yes);
            NoCmd = new RelayCommand(No);

            // OkCmd reuses Yes, so Ok and Yes give the same close result; CancelCmd, like
            // CloseAppCmd, exits the app instead of raising CloseRequested.
            OkCmd = new RelayCommand(Yes);
            CancelCmd = new RelayCommand(() => Utilities.AppShutdownManager.CloseApp(true, Core.Models.Enums.WinExitCodes.CLOSED_BY_USER));
        }

        #region ICommands and CommandMethods


        public IRelayCommand CloseAppCmd { get; private set; }
        public IRelayCommand YesCmd { get; private set; }
        public IRelayCommand NoCmd { get; private set; }
        public IRelayCommand OkCmd { get; private set; }
        public IRelayCommand CancelCmd { get; private set; }

        public string DialogHeaderText
        {
            get
            {
                return _customDialogModel.Header;
            }
            set
            {
                _customDialogModel.Header = value;
                // The model is written before the notification, so a handler reading the property
                // already sees the new value.
                OnPropertyChanged(nameof(DialogHeaderText));
            }
        }

        public string DialogDescriptionText
        {
            get
            {
                return _customDialogModel.Description;
            }
            set
            {
                _customDialogModel.Description = value;
                OnPropertyChanged(nameof(DialogDescriptionText));
            }
        }

        public bool IsYesButtonVisible
        {
            get
            {
                return _customDialogModel.IsYesButtonVisible;
            }
            set
            {
                _customDialogModel.IsYesButtonVisible = value;
                OnPropertyChanged(nameof(IsYesButtonVisible));
            }
        }
        public bool IsNoButtonVisible
        {
            get
            {
                return _customDialogModel.IsNoButtonVisible;
            }
            set
            {
                _customDialogModel.IsNoButtonVisible = value;
                OnPropertyChanged(nameof(IsNoButtonVisible));
            }
        }

        public bool IsCancelButtonVisible
        {
            get
            {
                return _customDialogModel.IsCancelButtonVisible;
            }
            set
            {
                _customDialogModel.IsCancelButtonVisible = value;
                OnPropertyChanged(nameof(IsCancelButtonVisible));
            }
        }

        public bool IsOkButtonVisible
        {
            get
            {
                return _customDialogModel.IsOkButtonVisible;
            }
            set
            {
                _customDialogModel.IsOkButtonVisible = value;
                OnPropertyChanged(nameof(IsOkButtonVisible));
            }
        }
        #endregion

        #region INPC
        /// <summary>
        /// Declared here directly; OnPropertyChanged does nothing when no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Raised only by Yes and No, and so also by Ok; with no subscriber those commands have no
        /// visible effect.
        /// </summary>
        public event EventHandler<CustomDialogClosedEventArgs>? CloseRequested;

        private void Yes()
        {
            // Passes true while No passes false, so a subscriber can tell the two answers apart.
            CloseRequested?.Invoke(this, new CustomDialogClosedEventArgs(true));
        }

        private void No()
        {
            CloseRequested?.Invoke(this, new CustomDialogClosedEventArgs(false));
        }
    }
}
