using System;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.InfReader.InfFiles
{
    public partial class InfFileInfoSet : IDisposable
    {
        private IntPtr _infHandle = new IntPtr();

        /// <summary>
        /// The file is opened here; the getter reopens it later whenever the handle has been
        /// cleared.
        /// </summary>
        public InfFileInfoSet(string infFilePath)
        {
            this.InfFilePath = infFilePath;
            this.InfHandle = SetupApi.OpenInfFile(this.InfFilePath);
        }

        public string InfFilePath { get; }

        /// <summary>
        /// A zero handle or a disposed set makes every read call OpenInfFile again before
        /// returning.
        /// </summary>
        public IntPtr InfHandle
        {
            get
            {
                // If InfHandle is disposed, open file again and get a new handle to INF file.
                if (this.Disposed ||
                    this._infHandle == IntPtr.Zero)
                {
                    this._infHandle = SetupApi.OpenInfFile(this.InfFilePath);
                    this.Disposed = false;
                }

                return this._infHandle;
            }

            set
            {
                this._infHandle = value;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Release runs at most once, and only from Dispose(); the finalizer path passes false and
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.Disposed)
            {
                this.Disposed = true;
                this.Release();
            }
        }

        /// <summary>
        /// Closes the INF file and clears the handle.
        /// </summary>
        private void Release()
        {
            SetupApi.CloseInfFile(this._infHandle);
            this._infHandle = IntPtr.Zero;
        }

        ~InfFileInfoSet()
        {
            this.Dispose(false);
        }
    }
}
