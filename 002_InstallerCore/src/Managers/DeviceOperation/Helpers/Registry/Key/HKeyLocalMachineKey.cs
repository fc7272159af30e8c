/*
 * Registry key rooted in the local-machine hive, defaulting to the Default view; all behaviour
 * comes from RegistryKey.
 */
using Microsoft.Win32;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry.Key
{
    public class HKeyLocalMachineKey : RegistryKey
    {
        public HKeyLocalMachineKey(string subKey, RegistryView regView = RegistryView.Default)
            : base(subKey, RegistryHive.LocalMachine, regView)
        {
        }
    }
}
