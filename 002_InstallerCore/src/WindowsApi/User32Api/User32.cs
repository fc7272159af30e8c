using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Installer.Core.Managers.DeviceOperation.Helpers;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Results;
using Installer.Core.Models.Enums;
using Installer.Core.Models.Exceptions;

namespace Installer.Core.WindowsApi.User32Api
{
    /// <summary>
    /// Windows and display settings through user32.dll. A Safe* method throws a
    /// <see cref="User32Exception"/> where the call reports a failure.
    /// </summary>
    public static class User32
    {
        private const string User32Dll = "user32.dll";
        private const int EnumCurrentSettings = -1;
        private const int DmBitsPerPel = 0x00040000;
        private const int DmPelsWidth = 0x00080000;
        private const int DmPelsHeight = 0x00100000;
        private const int DmDisplayFrequency = 0x00400000;
        private const int CdsUpdateRegistry = 0x00000001;
        private const int DispChangeSuccessful = 0;
        private const int DispChangeRestart = 1;

        /// <summary>
        /// DEVMODE for displays. The native dmBitsPerPel is a DWORD: dmBitsPerPel is its low word,
        /// which holds every real value, and dmBitsPerPelHighWord the rest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public short dmBitsPerPel;
            public short dmBitsPerPelHighWord;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// The window the user works in; zero while no window has the focus.
        /// </summary>
        public static IntPtr SafeGetForegroundWindow() => GetForegroundWindow();

        /// <summary>
        /// The thread that created the window, and the process it belongs to.
        /// </summary>
        public static int SafeGetWindowThreadProcessId(IntPtr windowHandle, out int processId)
        {
            var threadId = GetWindowThreadProcessId(windowHandle, out processId);
            if (threadId == 0)
                throw new User32Exception($"Cannot get the process of the window. {new Win32Exception(Marshal.GetLastWin32Error()).Message}");
            return threadId;
        }

        /// <summary>
        /// Sets how the window is shown (0 hides it, 5 shows it); true when it was visible before.
        /// </summary>
        public static bool SafeShowWindow(IntPtr windowHandle, int showCommand) => ShowWindow(windowHandle, showCommand);

        /// <summary>
        /// Reads the display mode with the given index (-1: the current one) of the display
        /// (null: the one the thread runs on); false past the last mode.
        /// </summary>
        public static bool SafeEnumDisplaySettings(string deviceName, int modeNumber, ref DEVMODE devMode)
        {
            devMode.dmSize = (short) Marshal.SizeOf<DEVMODE>();
            return EnumDisplaySettings(deviceName, modeNumber, ref devMode);
        }

        /// <summary>
        /// Sets the display mode of the primary display and keeps it in the registry. A mode that
        /// needs a restart succeeds with a final reboot; one that can't be set fails but lets the
        /// caller continue.
        /// </summary>
        public static IOperationResult SafeChangeDisplaySettings(int width, int height, short bitsPerPixel, int frequency)
        {
            var devMode = new DEVMODE();
            if (!SafeEnumDisplaySettings(null, EnumCurrentSettings, ref devMode))
                throw new User32Exception("Cannot read the current display settings.");
            devMode.dmPelsWidth = width;
            devMode.dmPelsHeight = height;
            devMode.dmBitsPerPel = bitsPerPixel;
            devMode.dmDisplayFrequency = frequency;
            devMode.dmFields = DmBitsPerPel | DmPelsWidth | DmPelsHeight | DmDisplayFrequency;

            var result = ChangeDisplaySettings(ref devMode, CdsUpdateRegistry);
            return result switch
            {
                DispChangeSuccessful => ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType.NoReboot, "The display settings have been changed."),
                DispChangeRestart => ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType.FinalReboot, "The display settings will be changed after reboot."),
                _ => ResultHelpers.GetGeneralResult(OperationResult.FailureButContinue, RebootType.NoReboot, $"Cannot change the display settings. Result code = {result}.")
            };
        }

        [DllImport(User32Dll)]
        private static extern IntPtr GetForegroundWindow();

        [DllImport(User32Dll, SetLastError = true)]
        private static extern int GetWindowThreadProcessId(IntPtr windowHandle, out int processId);

        [DllImport(User32Dll)]
        private static extern bool ShowWindow(IntPtr windowHandle, int showCommand);

        [DllImport(User32Dll, EntryPoint = "EnumDisplaySettingsW", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNumber, ref DEVMODE devMode);

        [DllImport(User32Dll, EntryPoint = "ChangeDisplaySettingsW", CharSet = CharSet.Unicode)]
        private static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);
    }
}
