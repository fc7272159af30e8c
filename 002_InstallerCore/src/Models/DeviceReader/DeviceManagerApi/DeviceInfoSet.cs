using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    /// <summary>
    ///     Represents a set of devices.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DeviceInfoSet : DisposableHandleBase
    {
        /// <summary>
        /// Set by no constructor shown, so it stays null.
        /// </summary>
        private readonly DeviceInterface _deviceInterface;
        private ICollection<DeviceInfo> _devices = new List<DeviceInfo>();
        private ICollection<DeviceInfo> _unknownDevices = new List<DeviceInfo>();

        /// <summary>
        ///     Gets a device info handle set for all class types.
        /// </summary>
        public static IntPtr AllClassesHandle
        {
            get
            {
                // Each access opens a new native set handle; the caller owns it.
                return SetupApi.GetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    SetupApi.DiGetClassFlags.AllClasses);
            }
        }

        /// <summary>
        ///     Gets a device info handle set for only present devices.
        /// </summary>
        public static IntPtr AllClassesPresentHandle
        {
            get
            {
                return SetupApi.GetClassDevs(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    SetupApi.DiGetClassFlags.Present | SetupApi.DiGetClassFlags.AllClasses);
            }
        }

        /// <summary>
        ///     Get a device info handle set for only present devices belonging to a class specified by its GUID.
        /// </summary>
        /// <param name="classGuid">The GUID of the class of device info set to filter by.</param>
        public static IntPtr AllPresentHandle(ref Guid classGuid)
        {
            return SetupApi.GetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, SetupApi.DiGetClassFlags.Present);
        }

        /// <summary>
        /// An empty result looks the same as "not computed", so the filter runs again on every
        /// access when no unknown devices exist.
        /// </summary>
        public ICollection<DeviceInfo> UnknownDevices
        {
            get
            {
                // A device counts as unknown when it has no device class property.
                if (_unknownDevices.Count == 0)
                    _unknownDevices = Devices.Where(t => t.TryGetProperty<string>(DevicePropertiesRepository.DeviceClass) == null).ToList();
                return _unknownDevices;
            }
        }

        public ICollection<DeviceInfo> Devices
        {
            get
            {
                // The list is enumerated only once and then cached. An empty result also counts as
                // "not loaded", so enumeration is retried on each access.
                if (_devices.Count == 0)
                {
                    var result = true;
                    uint index = 0;
                    var devicesList = new List<DeviceInfo>();
                    while (result)
                    {
                        var deviceInfoData = new SetupApi.SP_DEVINFO_DATA();
                        // The native API rejects the struct unless CbSize matches its marshalled
                        // size.
                        deviceInfoData.CbSize = Marshal.SizeOf(typeof(SetupApi.SP_DEVINFO_DATA));
                        // Indexes increase from 0 until the call fails; the failing call ends the
                        // loop whatever the error.
                        result = SetupApi.EnumDeviceInfo(Handle, index++, ref deviceInfoData);
                        if (result)
                            devicesList.Add(new DeviceInfo(Handle, deviceInfoData));
                        else
                            try
                            {
                                // The end-of-list error is expected and skipped; any other error
                                // is only logged, and the devices read so far are kept.
                                ThrowExceptionFromLastErrorIsNotSuccess();
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(ex, "DeviceInfoSet.Devices");
                            }
                    }

                    _devices = devicesList;
                }

                return _devices;
            }
        }

        /// <summary>
        ///     Initializes an instance of the <see cref="DeviceInfoSet" /> class using a device interface.
        ///     Note. This node doesn't retrive an unknown devices.
        /// </summary>
        /// <remarks>If the request class is not found in the registry, an exception is thrown</remarks>
        /// <param name="deviceInterface">The device interface.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="deviceInterface" /> is NULL.</exception>
        /// <exception cref="ArgumentException">Thrown if the handle in the interface is invalid.</exception>
        public DeviceInfoSet(DeviceInterface deviceInterface)
        {
            // Any set that DeviceInterface builds contains only present devices of that
            // interface's class GUID.
            if (deviceInterface == null) throw new ArgumentNullException(nameof(deviceInterface));
            var classGuid = deviceInterface.ClassGuid;
            // The native call signals failure with a zero handle in this check.
            var handle = AllPresentHandle(ref classGuid);
            if (handle == IntPtr.Zero)
                throw new ArgumentException("The specified device info set handle is invalid(DeviceInterface).");
            Handle = handle;
        }

        /// <summary>
        ///     Initializes an instance of the <see cref="DeviceInfoSet" /> class.
        /// </summary>
        /// <param name="presentDevices">
        ///     True, if user wants to include present devices only.
        /// </param>
        /// <exception cref="ArgumentException">Thrown if NULL handle was returned.</exception>
        public DeviceInfoSet(bool presentDevices = true)
        {
            // The default gives only devices that are present now; false also includes devices
            // that are not connected.
            var handle = presentDevices ? AllClassesPresentHandle : AllClassesHandle;
            if (handle == IntPtr.Zero)
                throw new ArgumentException("The specified device info set handle is invalid.");
            Handle = handle;
        }

        /// <summary>
        ///     Gets the description for a device setup class specified by its GUID.
        /// </summary>
        /// <param name="classGuid">The GUID of the class.</param>
        /// <returns>The description of the class.</returns>
        public static string GetClassDescription(Guid classGuid)
        {
            uint bufferSize = 0;
            // Size query: the first call fails by design and reports the needed length, counted in
            // characters.
            SetupApi.GetClassDescription(ref classGuid, IntPtr.Zero, 0, ref bufferSize);
            var realBufferSize = bufferSize;
            var description = new StringBuilder((int) realBufferSize);
            if (SetupApi.GetClassDescription(ref classGuid, description, realBufferSize, ref bufferSize))
                return description.ToString();
            return null;
        }

        /// <summary>
        ///     Gets the name for a device setup class specified by its GUID.
        /// </summary>
        /// <param name="classGuid">The GUID of the class.</param>
        /// <returns>The name of the class.</returns>
        public static string GetClassName(Guid classGuid)
        {
            uint bufferSize = 0;
            SetupApi.GetClassNameFromGuid(ref classGuid, IntPtr.Zero, 0, ref bufferSize);
            var realBufferSize = bufferSize;
            var name = new StringBuilder((int) realBufferSize);
            if (SetupApi.GetClassNameFromGuid(ref classGuid, name, realBufferSize, ref bufferSize))
                return name.ToString();
            return null;
        }

        /// <summary>
        /// Returns silently for success (0) and for "no more items" (0x103); any other last error
        /// is thrown as a Win32Exception.
        /// </summary>
        private static void ThrowExceptionFromLastErrorIsNotSuccess()
        {
            var lastError = Marshal.GetLastWin32Error();
            if (lastError == 0)
                return;
            var exception = new Win32Exception(lastError);
            // Enumeration APIs report the end of the list with this code, so it is not an error.
            if (lastError == 0x00000103)
                // No more data is available.
                return;
            throw exception;
        }
    }
}
