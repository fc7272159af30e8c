using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles;

using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector
{
    /// <summary>
    /// Selects final behaviour of Intel® Graphics Driver or Intel® Driver &amp; Support Assistant according to the platform state and current user's (application) request.
    /// </summary>
    public interface IDriverSelector
    {
        DeviceOperationType InstallerOperation
        {
            get;
        }

        AsyncLazy<ICollection<IInfFile>> DriversToUninstall
        {
            get;
        }

        /// <summary>
        /// Typed as a collection like DriversToUninstall, so more than one INF file can be selected
        /// for installation.
        /// </summary>
        AsyncLazy<ICollection<IInfFile>> DriverToInstall
        {
            get;
        }
    }
}
