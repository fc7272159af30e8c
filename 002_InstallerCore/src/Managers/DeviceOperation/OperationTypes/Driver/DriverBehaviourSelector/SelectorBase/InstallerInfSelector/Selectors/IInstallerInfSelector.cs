using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles;

using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector.Selectors
{
    /// <summary>
    /// Selects and prepares relevant Intel® Graphics Driver or Intel® Driver &amp; Support Assistant installer (either DCH or standard one) according to the platform state and current user's (application) request.
    /// </summary>
    public interface IInstallerInfSelector
    {
        /// <summary>
        /// This is the 'main' getter, which will indeed locate and execute get proper inf file (installer) - as its defined by the behaviour of this driver
        /// and beahviours in selector classes of lower layers (FromDeviceDchInstallerSelector, DCH installer by different source, Standard one, Outdated driver installer).
        ///
        /// The first matching installer will be given AND then it will be flushed out from its own INF file iterator.
        /// </summary>
        AsyncLazy<IInfFile> MatchingInfToDevice
        {
            // Reading this takes the first match out of the iterator, so each later
            // GetNextMatchingInfToDeviceAsync call returns a different INF. Call it repeatedly to
            // fall back when install, uninstall or rollback fails with the current one.
            get;
        }

        /// <summary>
        /// Provides next (AFTER potential first one) matchign INF file. When installation wont probably successfully perform integral operation with the current one (first one matching),
        /// then the newly found one (call again) will be returned (new, different INF), if any found. This is applied on both - installation, uninstallation, rollbacks.
        /// </summary>
        /// <returns>Returns INF file matching All criteria and is least prioritizes one - therefore call it repeatedly to fetch the others as well.</returns>
        Task<IInfFile> GetNextMatchingInfToDeviceAsync();
    }
}
