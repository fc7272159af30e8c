/*
 * Pairs a device property key with its value. The key must be non-null, the value may be null, and
 * subclasses can override Value.
 */
using System;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
 

    public class DeviceProperty : IDeviceProperty
    {
        public DeviceProperty(GenericDevicePropertyKey key, object value)
        {
            this.Key = key ?? throw new ArgumentNullException("key");
            _value = value;
        }

        public GenericDevicePropertyKey Key { get; private set; }

        public virtual object Value
        {
            get { return _value; }
        }

        private readonly object _value;

    }

}
