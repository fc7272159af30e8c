using System;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    // Provides the handle as well as the closing method
    public partial class DisposableHandleBase : IDisposable
    {
        public IntPtr Handle { get; set; }

        // For CA2000
        public void Dispose()
        {
            // The Disposed flag makes repeated Dispose calls release the handle only once.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Disposed { get; private set; }

        // For CA2215
        protected virtual void Dispose(bool disposing)
        {
            // Release runs only on the disposing path.
            if (disposing && !Disposed)
            {
                Disposed = true;
                Release();
            }
        }

        // For CA2000 
        ~DisposableHandleBase()
        {
            // Passes false, so the Release branch in Dispose(bool) does not run from the
            // finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Destroys the device info list the handle refers to.
        /// </summary>
        private void Release()
        {
            if (Handle != IntPtr.Zero) SetupApi.DestroyDeviceInfoList(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
