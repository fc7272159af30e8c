using System;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Entry
{
    public static class RegistryDwordValueConverter
    {
        /// <summary>
        /// Converts a specified verion number to integer number
        /// ie. 10.2.1000.21 => ((10 * 2^24) + (2 * 2^16) + 21)
        /// ie. 555.2.0.34 => ((555 * 2^24) + (2 * 2^16) + 34);
        /// </summary>
        /// <param name="version">Specified verion number (ie. 555.2.0.34)</param>
        /// <returns>Specified version number in a DWORD format</returns>
        public static long ConvertVersionToDwordValue(Version version)
        {
            // Null and 0.0 both give 0.
            if (version == null || version.Equals(new Version()))
            {
                return 0;
            }

            // Build is ignored and Revision is added unshifted, so 10.2.1000.21 gives 167772160 +
            // 131072 + 21 = 167903253. An undefined Revision (-1) takes one away. Shifting Major
            // by 24 overflows int once Major reaches 128; 555 cannot fit.
            return ((version.Major << 24) + (version.Minor << 16) + version.Revision);
        }
    }
}
