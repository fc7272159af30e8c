/*
 * Treats two DeviceInfo objects as equal when their ClassGuid values match, so sets and LINQ
 * operations using this comparer group devices by setup class rather than by instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    /// <summary>
    ///     Represents an equality comparer for the class <see cref="DeviceInfo" /> comparing the Guid values.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DeviceInfoClassGuidEqualityComparer : IEqualityComparer<DeviceInfo>
    {
        public bool Equals(DeviceInfo x, DeviceInfo y)
        {
            // Two nulls count as equal, and a single null never equals a device.
            if (x == null && y == null) return true;
            if (x != null && y != null)
                return x.ClassGuid.Equals(y.ClassGuid);
            return false;
        }

        public int GetHashCode(DeviceInfo obj)
        {
            if (obj != null)
                return obj.ClassGuid.GetHashCode();
            // All nulls share the hash -1, which fits with nulls being equal only to each other.
            return -1;
        }
    }
}
