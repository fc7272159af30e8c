using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.DbtApi
{
    /// <summary>
    /// Device broadcast structures of dbt.h.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class DbtApi
    {
        /// <summary>
        /// A device interface class broadcast; DbccName is the device interface's name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public static readonly DEV_BROADCAST_DEVICEINTERFACE Empty = new DEV_BROADCAST_DEVICEINTERFACE();

            public int DbccSize;
            public int DbccDeviceType;
            public int DbccReserved;
            public Guid DbccClassGuid;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string DbccName;
        }
    }
}
