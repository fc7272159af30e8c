/*
 * Abstract base for every installer stage view model: derived setters call OnPropertyChanged to
 * notify bindings, and each stage must report the loading bar step that MainWindowViewModel shows
 * while that stage is current.
 */
using Installer.Models.Enums;
using Installer.ViewModels.InstallerStages.Interfaces;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Installer.ViewModels
{
    [Serializable]
    public abstract class BaseViewModel : INotifyPropertyChanged, IInstallationStage
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a property setter can call this
        /// with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract LoadingBarStepType AssignedBarStepType { get; }
    }
}
