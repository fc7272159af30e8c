/*
 * Declares the silent switches -s, -f and --noExtras. All three share the SilentMode set, so they
 * combine with each other but not with options in another set such as --passive. Each HelpText
 * holds a resource name that is looked up in Lang through ResourceType.
 */
using CommandLine;
using Installer.Core.Resources.Languages;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches
{
	public interface ISilentModeSwitches
	{
		[Option('s', "silent", SetName = "SilentMode", HelpText = nameof(Lang.CommandLineParser_SilentModeHelpTxt), ResourceType = typeof(Lang))]
		public bool SilentMode { get; set; }

		[Option('f', "fresh", SetName = "SilentMode", HelpText = nameof(Lang.CommandLineParser_SilentModeFreshInstallHelpTxt), ResourceType = typeof(Lang))]
		public bool SilentFreshMode { get; set; }

		[Option("noExtras", SetName = "SilentMode", HelpText = nameof(Lang.CommandLineParser_SilentModeNoExtras), ResourceType = typeof(Lang))]
		public bool NoExtras { get; set; }
	}
}
