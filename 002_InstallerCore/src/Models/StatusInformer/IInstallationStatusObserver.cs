namespace Installer.Core.Models.StatusInformer
{
    /// <summary>
    /// Triggers change in the current user interface operation / process.
    /// </summary>
    public interface IInstallationStatusObserver
    {
        /// <summary>
        /// Informs the user interface about the change in the process - so it is able to progress its operations forward according to the new current status.
        /// </summary>
        void ReactOnInstallationStatus(string status, params string[] messageParameters);
    }
}
