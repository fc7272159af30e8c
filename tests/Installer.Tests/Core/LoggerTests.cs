/*
 * Checks that after PrepareLogger points logging at a file in a fresh temp folder, both a warning
 * and an installation detail are written there. It also checks that the detail reaches observers
 * registered on the shared InstallationDetailsLogger singleton. Because that singleton outlives
 * the test, the observer is unregistered and the folder deleted in finally.
 */
using System;
using System.IO;
using Installer.Core.Models.Logging;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Xunit;

namespace Installer.Tests.Core
{
    public class LoggerTests
    {
        /// <summary>
        /// Keeps only the latest message pushed to it, so the assert sees what the last
        /// LogInstallationDetail produced.
        /// </summary>
        private sealed class Observer : ILoggerObserver
        {
            public LoggerMessage Last { get; private set; }

            public void ReactOnNewLogMessage(LoggerMessage message) => Last = message;
        }

        [Fact]
        public void MessagesLandInThePreparedFileWithTheirLevelAndDetailsReachObservers()
        {
            var logFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"installer-test-{Guid.NewGuid():N}"));
            var logFile = Path.Combine(logFolder.FullName, "test.log");
            var observer = new Observer();
            SingletonBase<InstallationDetailsLogger>.Instance.RegisterObserver(observer);
            try
            {
                Logger.PrepareLogger(new[] { logFile });
                Logger.Warning("disk is nearly full");
                // The format string and its argument are combined before the message is written
                // and pushed, as the asserted text "Installing a.inf." shows.
                Logger.LogInstallationDetail("Installing {0}.", "a.inf");

                var text = File.ReadAllText(logFile);
                Assert.Contains("[WARNING] disk is nearly full", text);
                Assert.Contains("Installing a.inf.", text);
                Assert.Equal("Installing a.inf.", observer.Last.Message);
            }
            finally
            {
                SingletonBase<InstallationDetailsLogger>.Instance.UnregisterObserver(observer);
                // Later messages then fail to reach the deleted folder, and are dropped.
                logFolder.Delete(true);
            }
        }
    }
}
