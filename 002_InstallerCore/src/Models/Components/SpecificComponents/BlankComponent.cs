/*
 * Component with an empty installer path whose standard install step does nothing and returns
 * true.
 */
namespace Installer.Core.Models.Components.SpecificComponents
{
    public class BlankComponent : ExtrasComponent, ISupportsStandardInstall
    {
        public BlankComponent() : base(string.Empty)
        {
        }

        public bool RunStandardInstallation()
        {
            return true;
        }
    }
}
