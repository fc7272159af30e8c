using System;

namespace Installer.Core.Models.Exceptions
{
    /// <summary>
    /// Raised when a service can't be created, started, stopped or killed.
    /// </summary>
    public class ServiceOperationException : Exception
    {
        /// <inheritdoc cref = "Exception(string)" />
        public ServiceOperationException(string message) : base(message)
        {
        }
    }
}
