/*
 * Picks one driver-store selector for a device according to the device's runtime type, and passes
 * the two driver queries on to that selector. The selector is built the first time
 * MatchingDriverStoreSelector is read and is then cached in a field. After that, DriverInUse and
 * UnusedIntelDriversForDevice both return the AsyncLazy objects of that same instance.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector.Selectors;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using System;
using System.Collections.Generic;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector
{
    public class DriverStoreInfSelectorsManager
    {
        /// <summary>
        /// Fallback factory, used for any device that is neither a DisplayDevice nor a MediaDevice.
        /// </summary>
        private static readonly Func<IDevice, IDriverStoreInfSelector> DefaultDriverStoreSelectorDefinition =
            device => new GeneralClassSelector(device);

        /// <summary>
        /// Cache behind MatchingDriverStoreSelector; it stays null until that property is first
        /// read.
        /// </summary>
        private IDriverStoreInfSelector _driverStoreInfSelector;

        public DriverStoreInfSelectorsManager(
            IDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public IDevice Device { get; }

        /// <summary>
        /// The ??= operator runs the switch only while the field is null, so later reads return the
        /// same object. The arms are tried in order: a DisplayDevice gets DisplayClassSelector, a
        /// MediaDevice gets MediaClassSelector, and anything else goes to the default factory.
        /// </summary>
        public IDriverStoreInfSelector MatchingDriverStoreSelector =>
            _driverStoreInfSelector ??= Device switch
            {
                DisplayDevice _ => new DisplayClassSelector(Device),
                MediaDevice _ => new MediaClassSelector(Device),
                _ => DefaultDriverStoreSelectorDefinition(Device)
            };

        #region Public properties

        /// <summary>
        /// Both properties go through the cached selector, so repeated reads return the selector's
        /// own AsyncLazy objects rather than new ones.
        /// </summary>
        public AsyncLazy<IInfFile> DriverInUse =>
            MatchingDriverStoreSelector.DriverInUse;

        public AsyncLazy<ICollection<IInfFile>> UnusedIntelDriversForDevice =>
            MatchingDriverStoreSelector.UnusedIntelDriversForDevice;

        #endregion
    }
}
