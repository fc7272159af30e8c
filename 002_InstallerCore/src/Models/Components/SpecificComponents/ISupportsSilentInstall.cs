using Installer.Core.Models.InfReader.Sections.DDInstall;

namespace Installer.Core.Models.Components.SpecificComponents
{
    /// <summary>
    /// Inf File components operation, which support silent installation.
    /// </summary>
    internal interface ISupportsSilentInstall
    {
        /// <summary>
        /// Executes the silent installation.
        /// </summary>
        bool RunSilentInstallation();
    }
}
