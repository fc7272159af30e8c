/*
 * Wraps a DEVPROPKEY built from a property category GUID and a property id. With no Equals
 * override, two keys compare equal only by reference.
 */
using System;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    public sealed class GenericDevicePropertyKey
    {
        public readonly SetupApi.DEVPROPKEY PropertyKey;

        public GenericDevicePropertyKey(Guid propertyCategory, uint propertyId)
        {
            PropertyKey = new SetupApi.DEVPROPKEY
            {
                FmtId = propertyCategory,
                PId = propertyId
            };
        }
    }
}
