/*
 * Observer that is called with a LoggerMessage when a subject notifies it.
 */
namespace Installer.Core.Models.Logging
{
    public interface ILoggerObserver
    {
        void ReactOnNewLogMessage(LoggerMessage message);
    }
}
