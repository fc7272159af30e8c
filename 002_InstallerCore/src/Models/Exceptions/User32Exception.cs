using System;

namespace Installer.Core.Models.Exceptions
{
    /// <summary>
    /// Class describes Installer.Core.WindowsApi.User32
    /// </summary>
    public class User32Exception : Exception
    {
        /// <inheritdoc cref = "Exception()" />
        public User32Exception()
        {
        }

        /// <inheritdoc cref = "Exception(string)" />
        public User32Exception(string message) : base(message)
        {
        }

        /// <inheritdoc cref = "Exception(string, Exception)" />
        public User32Exception(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
