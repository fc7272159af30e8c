using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
// ReSharper disable once CheckNamespace


namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    public class DevicePropertyParsers
    {
        /// <summary>
        /// Reads a Guid from the start of the buffer; bufferLength is not used to limit the read.
        /// </summary>
        public static Guid ParseGuid(IntPtr pBuffer, uint bufferLength)
        {
            return Marshal.PtrToStructure(pBuffer, typeof(Guid)) as Guid? ?? Guid.Empty;
        }

        public static string ParseString(IntPtr pBuffer, uint bufferLength)
        {
            // Reads up to the first null character, so any data after an embedded terminator is
            // not returned.
            return Marshal.PtrToStringAuto(pBuffer);
        }

        public static IEnumerable<string> ParseStringList(IntPtr pBuffer, uint propertyBufferSize)
        {
            // SetupDiGetDevicePropertyW returns proper Unicode strings, even when Marshal's ANSI encoding is configured.
            // This means that any strings that it returns are twice as long as expected because they have empty
            // data in the high-order bytes. 

            int charLength = (int)propertyBufferSize / Marshal.SizeOf(typeof(short));
            // Example: a 20-byte buffer gives 10 characters, and "A\0BC\0\0" splits to ["A",
            // "BC"], because RemoveEmptyEntries drops the empty pieces from the double-null
            // terminator.
            var val = Marshal.PtrToStringAuto(pBuffer, charLength)?.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries).ToList().AsReadOnly();
            // A null string from the marshaller becomes an empty read-only list, so callers never
            // receive null.
            return val ?? new ReadOnlyCollection<string>(new List<string>());
        }

        public static uint ParseUInt32(IntPtr pBuffer, uint bufferLength)
        {
            // Reinterprets the 4-byte signed read as unsigned, so a stored -1 comes back as
            // 4294967295.
            return (uint)Marshal.ReadInt32(pBuffer);
        }

        internal static bool ParseBoolean(IntPtr p, uint bufferLength)
        {
            // True only for a one-byte buffer whose byte is non-zero; any other buffer length
            // reads as false.
            return (bufferLength == 1) && (Marshal.ReadByte(p) != 0);
        }


    }

}
