/*
 * A startup step whose Execute reports success, and ShutdownAfterFailed says whether a failure
 * ends the app.
 */
namespace Installer.Utilities.AppStartupOperationManager
{
    public interface IStartupOperation
    {
        bool ShutdownAfterFailed { get; }
        bool Execute();
    }
}
