/*
 * Reports whether old drivers may be removed, which holds unless the parsed command-line switches
 * set NoUninstall.
 */
using Installer.Core.Utilities;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors
{
    public static class DriverSelectorHelpers
    {
        public static bool CanUninstallOldDrivers() => !SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches.NoUninstall;
    }
}
