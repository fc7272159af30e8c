/*
 * Opens a set of present devices for one class GUID and lists, for each device, the interfaces of
 * that class together with their detail data. The constructor stores the GUID and then builds a
 * DeviceInfoSet from this object. GetDeviceInterfaceData enumerates interfaces through that set's
 * handle and fetches detail data for each one with a two-call size query. Last-error checks turn
 * real failures into Win32Exception but let the end-of-data code pass. Disposing releases the
 * owned set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Installer.Core.WindowsApi.DbtApi;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    [SupportedOSPlatform("windows")]
    public class DeviceInterface : IDisposable
    {
        private readonly DeviceInfoSet _deviceInfoSet;
        /// <summary>
        /// Makes Dispose idempotent, so the owned set is disposed at most once.
        /// </summary>
        private bool _disposedValue = false; // To detect redundant calls


        private readonly DbtApi.DEV_BROADCAST_DEVICEINTERFACE _deviceInterface = DbtApi.DEV_BROADCAST_DEVICEINTERFACE.Empty;

        /// <summary>
        ///     The device interface.
        /// </summary>
        /// <param name="deviceInterfaceClassGuid">The class GUID of the device interface.</param>
        public DeviceInterface(Guid deviceInterfaceClassGuid)
        {
            // Must be assigned before the next line, because the DeviceInfoSet constructor reads
            // ClassGuid from this object to open its handle. That constructor throws
            // ArgumentException when no handle comes back.
            ClassGuid = deviceInterfaceClassGuid;
            _deviceInfoSet = new DeviceInfoSet(this);
        }

        /// <summary>
        ///     Gets the class GUID of the device interface.
        /// </summary>
        public Guid ClassGuid { get; }

        public string Name
        {
            get
            {
                if (!DbtApi.DEV_BROADCAST_DEVICEINTERFACE.Empty.Equals(_deviceInterface))
                    return _deviceInterface.DbccName;
                return string.Empty;
            }
        }
        
        /// <summary>
        /// The owned set enumerates devices on first read and caches them while the list is
        /// non-empty.
        /// </summary>
        public IEnumerable<DeviceInfo> Devices => _deviceInfoSet.Devices;

        /// <summary>
        ///     Get the list of device interface data.
        /// </summary>
        /// <returns>The list of <see cref="DeviceInterfaceData" /> instances.</returns>
        public IEnumerable<DeviceInterfaceData> GetDeviceInterfaceData(DeviceInfo deviceInfo)
        {
            if (deviceInfo == null) throw new ArgumentNullException(nameof(deviceInfo));
            return GetDeviceInterfaceDataInternal(deviceInfo.DeviceInfoData, ClassGuid);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Only the managed (disposing) path disposes the set, but the flag is set either
                // way so later calls do nothing.
                if (disposing) _deviceInfoSet.Dispose();
                _disposedValue = true;
            }
        }

        /// <summary>
        /// Last error 0 and the end-of-data code both count as success, so this throws only for
        /// other errors.
        /// </summary>
        private static void ThrowExceptionFromLastErrorIsNotSuccess()
        {
            var lastError = Marshal.GetLastWin32Error();
            if (lastError == 0)
                return;
            var exception = new Win32Exception(lastError);
            if (lastError == 0x00000103)
                // No more data is available.
                return;
            throw exception;
        }

        private IEnumerable<DeviceInterfaceData> GetDeviceInterfaceDataInternal(SetupApi.SP_DEVINFO_DATA deviceInfoData,
            Guid classGuid)
        {
            uint index = 0;
            var devices = new List<DeviceInterfaceData>();
            while (true)
            {
                var deviceInterfaceData = new SetupApi.SP_DEVICE_INTERFACE_DATA
                    {CbSize = (uint) Marshal.SizeOf(typeof(SetupApi.SP_DEVICE_INTERFACE_DATA))};
                // Indexes start at 0 and grow by one per call, and the loop stops at the first
                // false return.
                if (!SetupApi.EnumDeviceInterfaces(_deviceInfoSet.Handle, ref deviceInfoData, ref classGuid, index++,
                    ref deviceInterfaceData)) break;
                var detailData = GetDeviceInterfaceDetailData(deviceInfoData,
                    deviceInterfaceData);
                devices.Add(new DeviceInterfaceData(deviceInterfaceData, detailData));
            }

            // Runs after the loop, so a stop caused by end of data passes silently while any other
            // error surfaces as a Win32Exception.
            ThrowExceptionFromLastErrorIsNotSuccess();
            return devices.AsReadOnly();
        }

        private SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA GetDeviceInterfaceDetailData(
            SetupApi.SP_DEVINFO_DATA deviceInfoData, SetupApi.SP_DEVICE_INTERFACE_DATA deviceInterfaceData)
        {
            uint nameSize = 0;
            // This first call passes no buffer and only learns the required size, which comes back
            // in nameSize.
            SetupApi.GetDeviceInterfaceDetail(_deviceInfoSet.Handle, ref deviceInterfaceData, IntPtr.Zero, 0,
                ref nameSize, ref deviceInfoData);
            SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData;
            deviceInterfaceDetailData = new SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA();
            // cbSize is set to the fixed header size the API expects, not the marshalled struct
            // size. A 64-bit process (IntPtr.Size 8) sends 8, and a 32-bit one sends 6.
            deviceInterfaceDetailData.CbSize = (uint) (IntPtr.Size == 8 ? IntPtr.Size : 6);
            var realNameSize = nameSize;
            if (SetupApi.GetDeviceInterfaceDetail(_deviceInfoSet.Handle, ref deviceInterfaceData,
                ref deviceInterfaceDetailData, realNameSize, ref nameSize, ref deviceInfoData))
                return deviceInterfaceDetailData;
            // On failure this may throw. If the last error is 0 or end of data, Empty is returned
            // instead, and DeviceInterfaceData.DevicePath turns that into null.
            ThrowExceptionFromLastErrorIsNotSuccess();
            return SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA.Empty;
        }
    }
}
