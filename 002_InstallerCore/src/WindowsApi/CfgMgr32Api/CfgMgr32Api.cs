using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.CfgMgr32Api
{
    /// <summary>
    /// The device tree through cfgmgr32.dll.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class CfgMgr32Api
    {
        private const string CfgMgr32Dll = "cfgmgr32.dll";
        private const int CrSuccess = 0;
        private const int CmLocateDevNodeNormal = 0;
        private const int CmReenumerateSynchronous = 1;

        /// <summary>
        /// Scans the whole device tree for hardware changes, as Device Manager's "Scan for hardware
        /// changes" does, and returns when the scan is done.
        /// </summary>
        /// <returns>True when the scan ran.</returns>
        public static bool ScanForHardwareChanges()
        {
            // A null device instance id locates the root of the device tree.
            return CM_Locate_DevNode(out var rootDevInst, null, CmLocateDevNodeNormal) == CrSuccess &&
                   CM_Reenumerate_DevNode(rootDevInst, CmReenumerateSynchronous) == CrSuccess;
        }

        [DllImport(CfgMgr32Dll, EntryPoint = "CM_Locate_DevNodeW", CharSet = CharSet.Unicode)]
        private static extern int CM_Locate_DevNode(out int devInst, string deviceId, int flags);

        [DllImport(CfgMgr32Dll)]
        private static extern int CM_Reenumerate_DevNode(int devInst, int flags);
    }
}
