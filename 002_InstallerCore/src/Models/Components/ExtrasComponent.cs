/*
 * Base for optional install components that exposes two versions, computed on first read by
 * overridable methods and cached, with setters to replace them. The base methods return null, and
 * a null result is not kept: each read calls the method again.
 */
using System;

namespace Installer.Core.Models.Components
{
    public class ExtrasComponent : InstallableComponent
    {
        public ExtrasComponent(string installerPath) : base(installerPath)
        {
        }

        public Version CurrentVersion { get => _currentVersion ??= this.GetCurrentVersion(); set => _currentVersion = value; }

        public Version AlreadyInstalledVersion { get => _alreadyInstalledVersion ??= this.GetAlreadyInstalledVersion(); set => _alreadyInstalledVersion = value;  }

        protected virtual Version GetCurrentVersion()
        {
            return null;
        }

        protected virtual Version GetAlreadyInstalledVersion()
        {
            return null;
        }

        private Version _currentVersion;
        private Version _alreadyInstalledVersion;
    }
}
