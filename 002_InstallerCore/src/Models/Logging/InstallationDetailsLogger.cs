using System.Collections.Generic;

using Installer.Core.Utilities;

namespace Installer.Core.Models.Logging {
    /// <summary>
    /// Class which handles every message which need to be logged about installation
    /// so all observers which are attached can react on new message to be logged. <br/>
    /// Only one instance per every execution of program - <b>Singleton Pattern</b>.
    /// </summary>
    public class InstallationDetailsLogger : SingletonBase<InstallationDetailsLogger>, ILoggerSubject {
        /// <summary>
        /// Keeps every message ever logged for this run, in the order it was logged. The list is
        /// never trimmed.
        /// </summary>
        private readonly List<LoggerMessage> _loggedMessages = new List<LoggerMessage>();

        private readonly List<ILoggerObserver> _observers = new List<ILoggerObserver>();

        public void Log(LoggerMessage message) {
            // The message is stored before observers are told, so an observer that throws still
            // leaves it recorded.
            _loggedMessages.Add(message);
            NotifyObservers(message);
        }

        public void RegisterObserver(ILoggerObserver observer) {
            // Duplicates are ignored, so each observer gets each message at most once.
            if (!_observers.Contains(observer)) {
                _observers.Add(observer);
            }
        }

        public void UnregisterObserver(ILoggerObserver observer) {
            if (_observers.Contains(observer)) {
                _observers.Remove(observer);
            }
        }

        public void NotifyObservers(LoggerMessage message) {
            foreach (var observer in _observers) {
                observer.ReactOnNewLogMessage(message);
            }
        }
    }
}
