/*
 * Holds one enumerated interface record with its detail data and exposes its path, flags and
 * interface class GUID. An Empty detail record, produced when the detail query fails without
 * throwing, gives a null DevicePath.
 */
using System;
using System.Runtime.Versioning;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    [SupportedOSPlatform("windows")]
    public class DeviceInterfaceData
    {
        private readonly SetupApi.SP_DEVICE_INTERFACE_DATA _deviceInterfaceData;
        private readonly SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA _deviceInterfaceDetailData;

        internal DeviceInterfaceData(SetupApi.SP_DEVICE_INTERFACE_DATA deviceInterfaceData,
            SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA detailData)
        {
            _deviceInterfaceData = deviceInterfaceData;
            _deviceInterfaceDetailData = detailData;
        }

        public string DevicePath
        {
            get
            {
                if (SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA.Empty.Equals(_deviceInterfaceDetailData)) return null;
                return _deviceInterfaceDetailData.DevicePath;
            }
        }

        /// <summary>
        /// The flags go through int before the enum cast, which keeps the raw bit value.
        /// </summary>
        public DeviceInterfaceDataFlags Flags => (DeviceInterfaceDataFlags) (int) _deviceInterfaceData.Flags;

        public Guid InterfaceClassGuid => _deviceInterfaceData.InterfaceClassGuid;
    }
}
