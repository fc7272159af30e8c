using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Results
{
    /// <summary>
    /// Provides properties result operations will implement to provide better behaviour and care about each operation to support.
    /// </summary>
    public interface IOperationResult
    {
        /// <summary>
        /// Install Operation result.
        /// </summary>
        OperationResult OperationResult
        {
            // Success is the first member, so a result left unset reads as success.
            get;
            set;
        }

        /// <summary>
        /// Log Message to show on the result log
        /// </summary>
        string ResultLogMessage
        {
            get;
            set;
        }

        /// <summary>
        /// How should the system be rebooted - when any operation results require to do so.
        /// </summary>
        RebootType Reboot
        {
            // NoReboot is the first member, so a result left unset requests no reboot.
            get;
            set;
        }
    }
}
