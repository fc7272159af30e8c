using Installer.Core.Models.InfReader.Sections.DDInstall;

namespace Installer.Core.Models.Components.SpecificComponents
{
    /// <summary>
    /// Inf File components operation, which support installation (Copy Inf) defined in DDInstall.Standard.Install
    /// </summary>
    public interface ISupportsStandardInstall
    {
        /// <summary>
        /// Prepares the inf file driver folder for the device.
        /// Its assumed to happen after Driver Components are Installed and removed from Registry.
        /// </summary>
        bool RunStandardInstallation();
    }
}
