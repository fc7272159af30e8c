/*
 * Declares the -p/--passive flag. Its own PassiveMode set keeps it from being combined with
 * options in other sets, and its help text is a Lang resource name.
 */
using CommandLine;
using Installer.Core.Resources.Languages;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches
{
	public interface IPassiveModeSwitches
	{
		[Option('p', "passive", SetName = "PassiveMode", HelpText = nameof(Lang.CommandLineParser_PassiveModeHelpTxt), ResourceType = typeof(Lang))]
		public bool PassiveMode { get; set; }
	}
}
