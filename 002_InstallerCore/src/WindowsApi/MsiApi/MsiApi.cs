using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Installer.Core.WindowsApi.MsiApi
{
    /// <summary>
    /// Properties of Windows Installer packages through msi.dll.
    /// </summary>
    [SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = ConstantsCommon.NamespaceTheSame)]
    public static class MsiApi
    {
        private const string MsiDll = "msi.dll";
        private const uint ErrorSuccess = 0;

        /// <summary>
        /// MSIOPENPACKAGEFLAGS_IGNOREMACHINESTATE: reads the package without looking at what is
        /// installed.
        /// </summary>
        private const uint IgnoreMachineState = 0x00000001;

        /// <summary>
        /// The package's ProductVersion; null when it can't be read.
        /// </summary>
        public static string GetVersionInfo(string packagePath) => GetPackageProperty(packagePath, "ProductVersion");

        /// <summary>
        /// The package's ProductCode; null when it can't be read.
        /// </summary>
        public static string GetProductCode(string packagePath) => GetPackageProperty(packagePath, "ProductCode");

        private static string GetPackageProperty(string packagePath, string propertyName)
        {
            if (MsiOpenPackageEx(packagePath, IgnoreMachineState, out var package) != ErrorSuccess)
            {
                return null;
            }

            try
            {
                // Size query; the length leaves out the terminating null.
                uint length = 0;
                MsiGetProductProperty(package, propertyName, null, ref length);
                var value = new StringBuilder((int) ++length);
                return MsiGetProductProperty(package, propertyName, value, ref length) == ErrorSuccess && value.Length > 0
                    ? value.ToString()
                    : null;
            }
            finally
            {
                MsiCloseHandle(package);
            }
        }

        [DllImport(MsiDll, EntryPoint = "MsiOpenPackageExW", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenPackageEx(string packagePath, uint options, out uint package);

        [DllImport(MsiDll, EntryPoint = "MsiGetProductPropertyW", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductProperty(uint package, string property, StringBuilder value, ref uint valueLength);

        [DllImport(MsiDll)]
        private static extern uint MsiCloseHandle(uint handle);
    }
}
