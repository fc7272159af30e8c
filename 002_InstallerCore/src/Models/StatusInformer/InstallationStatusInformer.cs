/*
 * Turns an installation status into a localized message and sends it, with the raw parameters, to
 * every registered observer. NotifyObservers looks up the resource string for the status and
 * formats it with the parameters using the invariant culture. It stops without notifying anyone
 * when the status has no message. Observers are kept in registration order in a list held by the
 * single shared instance.
 */
using System.Collections.Generic;
using System.Globalization;

using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

using static Installer.Core.Utilities.Logging.Logger;

namespace Installer.Core.Models.StatusInformer {
    /// <summary>
    /// Class used for informing some object which are attached as observers.
    /// Only one instance per every execution of program - <b>Singleton Pattern</b>.
    /// </summary>
    public class InstallationStatusInformer : SingletonBase<InstallationStatusInformer>, IInstallationStatusSubject {
        private readonly IList<IInstallationStatusObserver> _observers = new List<IInstallationStatusObserver>();

        /// <summary>
        /// Unlike unregistering, adding does not check for duplicates, so an observer registered
        /// twice is notified twice for each status.
        /// </summary>
        public void RegisterObserver(IInstallationStatusObserver observer) {
            _observers.Add(observer);
        }

        public void UnregisterObserver(IInstallationStatusObserver observer) {
            if (_observers.Contains(observer)) {
                _observers.Remove(observer);
            }
        }

        public void NotifyObservers(InstallationStatus status, params string[] messageParameters) {
            string? output = GetStatusMessage(status, messageParameters);
            if (output == null) {
                return;
            }

            // Observers are called synchronously in order, so an exception from one stops the loop
            // before later observers are notified.
            foreach (var observer in _observers) {
                observer.ReactOnInstallationStatus(output, messageParameters);
            }
        }

        private static string? GetStatusMessage(
            InstallationStatus status,
            params string[] messageParameters) {

            var unformattedOutput = status switch {
                InstallationStatus.PreparingDriverResources => Lang.InstallationStatus_PreparingDriverResourcesMessage,
                InstallationStatus.InitializingInstallation => Lang.InstallationStatus_InitializingInstallationMessage,
                InstallationStatus.RevertingDriverOperations => Lang.InstallationStatus_RevertingInstallationMessage,
                InstallationStatus.InstallingExtras => Lang.InstallationStatus_InstallingExtrasMessage,
                InstallationStatus.FinalizingOperations => Lang.InstallationStatus_FinalizingDriverMessage,
                InstallationStatus.UninstallingGraphicsDriver => Lang.InstallationStatus_UninstallingGraphicsDriver,
                InstallationStatus.UninstallingAudioDriver => Lang.InstallationStatus_UninstallingAudioDriver,
                InstallationStatus.InstallingNewGraphicsDriver => Lang.InstallationStatus_InstallingNewGraphicsDriver,
                InstallationStatus.InstallingNewAudioDriver => Lang.InstallationStatus_InstallingNewAudioDriver,
                InstallationStatus.CollectingInfoAboutDrivers => Lang.InstallationStatus_CollectingInfoAboutDrivers,
                _ => null
            };

            // An unlisted status is logged as an error and yields null, which makes
            // NotifyObservers return without notifying anyone.
            if (unformattedOutput == null) {
                Error($"Status {status} is not supported by {nameof(InstallationStatusInformer)}.");
                return null;
            }

            // Parameters fill the placeholders by position: a message "{0} of {1}" with ["2", "5"]
            // gives "2 of 5". A placeholder beyond the supplied parameters makes string.Format
            // throw FormatException.
            return string.Format(CultureInfo.InvariantCulture, unformattedOutput, messageParameters);
        }
    }
}
