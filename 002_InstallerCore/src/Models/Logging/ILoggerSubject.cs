/*
 * Logging subject that keeps a register of observers and passes a LoggerMessage to them through
 * NotifyObservers.
 */
namespace Installer.Core.Models.Logging
{
    public interface ILoggerSubject
    {
        void RegisterObserver(ILoggerObserver observer);

        void UnregisterObserver(ILoggerObserver observer);

        void NotifyObservers(LoggerMessage message);
    }
}
