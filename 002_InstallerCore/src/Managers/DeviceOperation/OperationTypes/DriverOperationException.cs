/*
 * Exception raised by driver operations, for example when a verification finds the system not in
 * the expected state; it offers the three usual constructors.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes
{
    public class DriverOperationException : Exception
    {
        public DriverOperationException()
        {
        }

        public DriverOperationException(string message)
            : base(message)
        {
        }

        public DriverOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
