using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.Enums;

namespace Installer.Core.WindowsApi.NewDevApi
{
    /// <summary>
    /// Driver package installation, uninstallation and rollback through newdev.dll. Each result
    /// carries the Win32 error code of the call (0 on success) and a final reboot when Windows
    /// asks for one.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class NewDevApi
    {
        private const string NewDevDll = "newdev.dll";

        /// <summary>
        /// DIIRFLAG_FORCE_INF: the installer has chosen the driver itself, so it is installed on the
        /// matching devices even when it is not a better match than their current driver.
        /// </summary>
        private const uint DiirFlagForceInf = 0x00000002;

        private const uint RollbackFlagNoUi = 0x00000001;

        /// <summary>
        /// Adds the driver package to the driver store and installs it on the matching devices.
        /// </summary>
        public static DriverResult InstallDriver(string infPath) =>
            GetDriverResult(DiInstallDriver(IntPtr.Zero, infPath, DiirFlagForceInf, out var needReboot), needReboot);

        /// <summary>
        /// Removes the driver package from the devices that use it and from the driver store.
        /// </summary>
        public static DriverResult UninstallDriver(string infPath) =>
            GetDriverResult(DiUninstallDriver(IntPtr.Zero, infPath, 0, out var needReboot), needReboot);

        /// <summary>
        /// Brings back the driver the device had before its last driver update.
        /// </summary>
        public static DriverResult Rollback(IDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            var deviceInfo = device.GetDeviceInfoData();
            var deviceInfoData = deviceInfo.DeviceInfoData;
            return GetDriverResult(DiRollbackDriver(deviceInfo.DeviceInfoSetIntPtr, ref deviceInfoData, IntPtr.Zero,
                RollbackFlagNoUi, out var needReboot), needReboot);
        }

        /// <summary>
        /// Must be called right after the native call, before anything else sets the last error.
        /// </summary>
        private static DriverResult GetDriverResult(bool succeeded, bool needReboot)
        {
            var errorCode = succeeded ? 0 : Marshal.GetLastWin32Error();
            return ResultHelpers.GetDriverResult(
                succeeded ? OperationResult.Success : OperationResult.FatalFailure,
                needReboot ? RebootType.FinalReboot : RebootType.NoReboot,
                errorCode,
                succeeded ? "Operation was successful." : $"Operation failed. Details: {new Win32Exception(errorCode).Message}.");
        }

        [DllImport(NewDevDll, EntryPoint = "DiInstallDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DiInstallDriver(IntPtr hwndParent, string infPath, uint flags, out bool needReboot);

        [DllImport(NewDevDll, EntryPoint = "DiUninstallDriverW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DiUninstallDriver(IntPtr hwndParent, string infPath, uint flags, out bool needReboot);

        [DllImport(NewDevDll, SetLastError = true)]
        private static extern bool DiRollbackDriver(IntPtr deviceInfoSet, ref SetupApi.SetupApi.SP_DEVINFO_DATA deviceInfoData,
            IntPtr hwndParent, uint flags, out bool needReboot);
    }
}
