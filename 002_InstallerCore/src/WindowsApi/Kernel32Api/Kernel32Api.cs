using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.Kernel32Api
{
    /// <summary>
    /// Disk space and the console through kernel32.dll. The disk functions throw a
    /// <see cref="Win32Exception"/> when the call fails.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class Kernel32Api
    {
        private const string Kernel32Dll = "kernel32.dll";
        private const uint InvalidFileSize = 0xFFFFFFFF;

        /// <summary>
        /// The space the file takes on its disk: its (compressed) size rounded up to whole
        /// clusters.
        /// </summary>
        public static long GetFileSizeOnDisk(string path)
        {
            var lowSize = GetCompressedFileSize(path, out var highSize);
            var error = Marshal.GetLastWin32Error();
            if (lowSize == InvalidFileSize && error != 0) throw new Win32Exception(error);
            if (!GetDiskFreeSpace(Path.GetPathRoot(Path.GetFullPath(path)), out var sectorsPerCluster, out var bytesPerSector, out _, out _))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            var clusterSize = (long) sectorsPerCluster * bytesPerSector;
            var size = ((long) highSize << 32) + lowSize;
            return (size + clusterSize - 1) / clusterSize * clusterSize;
        }

        /// <summary>
        /// The free bytes on the disk of the directory that this user may use.
        /// </summary>
        public static ulong GetDiskFreeSpace(string directory)
        {
            if (!GetDiskFreeSpaceEx(directory, out var freeBytesAvailable, out _, out _))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return freeBytesAvailable;
        }

        /// <summary>
        /// The window of the process's console; zero when the process has none.
        /// </summary>
        public static IntPtr SafeGetConsoleWindow() => GetConsoleWindow();

        /// <summary>
        /// Gives the process a new console; false when it already has one.
        /// </summary>
        public static bool SafeAllocConsole() => AllocConsole();

        /// <summary>
        /// Detaches the process from its console; false when it has none.
        /// </summary>
        public static bool SafeFreeConsole() => FreeConsole();

        [DllImport(Kernel32Dll, EntryPoint = "GetCompressedFileSizeW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetCompressedFileSize(string fileName, out uint fileSizeHigh);

        [DllImport(Kernel32Dll, EntryPoint = "GetDiskFreeSpaceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpace(string rootPathName, out uint sectorsPerCluster, out uint bytesPerSector,
            out uint numberOfFreeClusters, out uint totalNumberOfClusters);

        [DllImport(Kernel32Dll, EntryPoint = "GetDiskFreeSpaceExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes,
            out ulong totalNumberOfFreeBytes);

        [DllImport(Kernel32Dll)]
        private static extern IntPtr GetConsoleWindow();

        [DllImport(Kernel32Dll, SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport(Kernel32Dll, SetLastError = true)]
        private static extern bool FreeConsole();
    }
}
