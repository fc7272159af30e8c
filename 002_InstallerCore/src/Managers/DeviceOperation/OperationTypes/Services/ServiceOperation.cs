/*
 * Base for operations on one named service. It rejects a null name at construction, offers an
 * `IgnoreErrors` switch for subclasses, and always reports `NoReboot` as its reboot type.
 */
using Installer.Core.Models.Enums;
using System;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Services
{
    public abstract class ServiceOperation : DriverOperation
    {
        #region Constructors

        protected ServiceOperation(string serviceName)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
        }

        #endregion

        #region Properties

        public bool IgnoreErrors { get; set; }

        protected RebootType RebootType => RebootType.NoReboot;

        protected string ServiceName { get; }

        #endregion
    }
}
