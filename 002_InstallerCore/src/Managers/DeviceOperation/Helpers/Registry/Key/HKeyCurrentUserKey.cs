/*
 * Registry key rooted in the current-user hive, defaulting to the Default view; all behaviour
 * comes from RegistryKey.
 */
using Microsoft.Win32;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key
{
    public class HKeyCurrentUserKey : RegistryKey
    {
        public HKeyCurrentUserKey(string subKey, RegistryView regView = RegistryView.Default)
            : base(subKey, RegistryHive.CurrentUser, regView)
        {
        }
    }
}
