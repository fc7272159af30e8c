/*
 * Declares the -v option, which takes a string value and is hidden from the generated help.
 */
using CommandLine;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches
{
	public interface IMupModeSwitches
	{
		[Option('v', Hidden = true, MetaValue = "MupCmd")]
		public string SpecialMupMode { get; set; }
	}
}
