using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles;

using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector.Selectors
{
    public interface IDriverStoreInfSelector
    {
        /// <summary>
        /// When the driver is in use at the moment and awaited - its returned.
        /// </summary>
        AsyncLazy<IInfFile> DriverInUse
        {
            get;
        }

        /// <summary>
        /// Provides Intel® driver or extras component with matching DeviceInstancePath filter.
        /// </summary>
        AsyncLazy<ICollection<IInfFile>> UnusedIntelDriversForDevice
        {
            // Going by the name, the INF in use is not part of this set; DriverInUse provides that
            // one separately.
            get;
        }
    }
}
