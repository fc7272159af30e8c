using System;
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.WintrustApi
{
    /// <summary>
    /// Authenticode signatures of files through wintrust.dll.
    /// </summary>
    public static class Wintrust
    {
        private const string WintrustDll = "wintrust.dll";
        private const uint WtdUiNone = 2;
        private const uint WtdRevokeNone = 0;
        private const uint WtdChoiceFile = 1;
        private const uint WtdStateActionVerify = 1;
        private const uint WtdStateActionClose = 2;

        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy.
        /// </summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// INVALID_HANDLE_VALUE as the window: no interactive user, so nothing is shown.
        /// </summary>
        private static readonly IntPtr NoInteractiveUser = new IntPtr(-1);

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public uint CbStruct;
            public IntPtr FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint CbStruct;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public uint UiChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public uint ProvFlags;
            public uint UiContext;
            public IntPtr SignatureSettings;
        }

        /// <summary>
        /// True when the file carries an Authenticode signature that chains to a trusted root.
        /// </summary>
        public static bool IsTrusted(string path)
        {
            var fileInfo = new WINTRUST_FILE_INFO
            {
                CbStruct = (uint) Marshal.SizeOf<WINTRUST_FILE_INFO>(),
                FilePath = Marshal.StringToHGlobalUni(path)
            };
            var fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);
                var data = new WINTRUST_DATA
                {
                    CbStruct = (uint) Marshal.SizeOf<WINTRUST_DATA>(),
                    UiChoice = WtdUiNone,
                    RevocationChecks = WtdRevokeNone,
                    UnionChoice = WtdChoiceFile,
                    FileInfo = fileInfoPointer,
                    StateAction = WtdStateActionVerify
                };
                var action = GenericVerifyV2;
                var result = WinVerifyTrust(NoInteractiveUser, ref action, ref data);

                // The verification keeps its state data until it is closed.
                data.StateAction = WtdStateActionClose;
                WinVerifyTrust(NoInteractiveUser, ref action, ref data);
                return result == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPointer);
                Marshal.FreeHGlobal(fileInfo.FilePath);
            }
        }

        [DllImport(WintrustDll)]
        private static extern int WinVerifyTrust(IntPtr windowHandle, ref Guid actionId, ref WINTRUST_DATA data);
    }
}
