using System;
using System.Diagnostics;
using System.Runtime.Versioning;

using Installer.Core.Utilities.Logging;
using static Installer.Core.Utilities.Logging.Logger;

namespace Installer.Core.Models.StatusInformer {
    /// <summary>
    /// Class which reacts on installation status and writes appropriate Event 
    /// into Event Viewer under "Application" log.<br/>
    /// It is necessary to execute application with administrator rights to create
    /// new log with custom name.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public class EventLogObserver : IInstallationStatusObserver {
        /// <summary>
        /// Source name under which entries appear in the Application log. Registering a new source
        /// needs administrator rights.
        /// </summary>
        private const string SourceAppNameInEventLog = "Installer";

        /// <summary>
        /// Writes only the formatted status as an Information entry. The message parameters are not
        /// used here.
        /// </summary>
        public void ReactOnInstallationStatus(string status, params string[] messageParameters) {
            try {
                using EventLog eventLog = new EventLog("Application") {
                    Source = SourceAppNameInEventLog
                };
                eventLog.WriteEntry(status, EventLogEntryType.Information);
            }
            catch (Exception exc) {
                Exception(exc, "Something went wrong while reacting on installation status in EventLog");
            }
        }
    }
}
