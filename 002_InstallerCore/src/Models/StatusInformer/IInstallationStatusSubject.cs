using Installer.Core.Models.Enums;

namespace Installer.Core.Models.StatusInformer
{
    /// <summary>
    /// Interface injected for each operation, which wants to change the current system status according to its specific activities or its outputs.
    /// </summary>
    public interface IInstallationStatusSubject
    {
        /// <summary>
        /// Adds new observer for the status division choices.
        /// </summary>
        /// <param name="observer">Observer to be added to the list.</param>
        void RegisterObserver(IInstallationStatusObserver observer);

        /// <summary>
        /// Removes the existing observer from the list.
        /// </summary>
        /// <param name="observer">Observer to be removed from the list.</param>
        void UnregisterObserver(IInstallationStatusObserver observer);

        /// <summary>
        /// Notifies the existing status observers to react on the new status to further ease the user interface to present.
        /// </summary>
        void NotifyObservers(InstallationStatus status, params string[] messageParameters);
    }
}
