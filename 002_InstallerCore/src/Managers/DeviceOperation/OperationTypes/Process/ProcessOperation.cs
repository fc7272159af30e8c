using System;
using Installer.Core.Models.Enums;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Process
{
    /// <summary>
    /// An operation base class to run a process.
    /// </summary>
    public abstract class ProcessOperation : DriverOperation
    {
        protected ProcessOperation(string filePath)
        {
            FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public bool IgnoreErrors { get; set; }

        /// <summary>
        /// A path to a process file to be run.
        /// </summary>
        protected string FilePath { get; }

        /// <summary>
        /// A helper (inverted) value.
        /// </summary>
        protected bool StopOnErrors => !IgnoreErrors;

        /// <summary>
        /// Fixed at 10 seconds for every process step.
        /// </summary>
        protected TimeSpan ProcessTimeout => TimeSpan.FromSeconds(10);

        protected RebootType RebootType => RebootType.NoReboot;
    }
}
