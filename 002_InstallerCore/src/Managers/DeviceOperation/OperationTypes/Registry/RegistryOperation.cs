using Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Registry
{
    /// <summary>
    /// General registry operation.
    /// The term "registry key" is being described in the <see cref="RegistryKey"/> class.
    /// </summary>
    public abstract class RegistryOperation : DriverOperation
    {
        /// <summary>
        /// Off by default, so registry steps abort the install on failure unless this is set.
        /// </summary>
        public bool IgnoreErrors { get; set; }
        
        /// <summary>
        /// A helper (inverted) value.
        /// </summary>
        public bool StopOnErrors => !IgnoreErrors;

        public RegistryKey Key { get; protected set; }

        protected RebootType RebootType => RebootType.NoReboot;
    }
}
