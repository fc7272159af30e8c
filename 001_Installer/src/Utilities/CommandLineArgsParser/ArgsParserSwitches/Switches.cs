/*
 * Declares the installer's switches for the CommandLine library. Each Option attribute names the
 * short and/or long form that the parser binds to a property, and HelpText names a Lang resource
 * property that, together with ResourceType, gives localized help. Hidden options parse normally
 * but are left out of the help screen. Properties without an Option attribute are never bound by
 * the parser and keep their defaults unless code assigns them.
 */
namespace Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches
{
    #region Imports

    using CommandLine;
    using Core.Resources.Languages;

    #endregion Imports

    public class Switches : IPassiveModeSwitches, ISilentModeSwitches, IMupModeSwitches
    {
        #region Properties
        [Option("report", HelpText = nameof(Lang.CommandLineParser_ReportHelpTxt), ResourceType = typeof(Lang))]
        public string Report { get; set; }

        /// <summary>
        /// Boolean options are flags: present means true and absent leaves false; "/b" and
        /// "/reboot" reach the parser as "-b" and "--reboot" after argument preparation.
        /// </summary>
        [Option('b', "reboot", HelpText = nameof(Lang.CommandLineParser_RebootHelpTxt), ResourceType = typeof(Lang))]
        public bool RebootRequired { get; set; }

        [Option('o', "overwrite", HelpText = nameof(Lang.CommandLineParser_OverwriteHelpTxt), ResourceType = typeof(Lang))]
        public bool Overwrite { get; set; }

        [Option('u', "uninstall", Hidden = true, HelpText = nameof(Lang.CommandLineParser_UninstallHelpTxt), ResourceType = typeof(Lang))]
        public bool Uninstall { get; set; }

        [Option("nouninstall", Hidden = true, HelpText = nameof(Lang.CommandLineParser_NoUninstallHelpTxt), ResourceType = typeof(Lang))]
        public bool NoUninstall { get; set; }

        /// <summary>
        /// Only a short name is given, so the option is written as -g with the code as a separate
        /// argument; MetaValue only shapes the help line.
        /// </summary>
        [Option('g', MetaValue = "<lcid>", HelpText = nameof(Lang.CommandLineParser_LanguageCodeHelpTxt), ResourceType = typeof(Lang))]
        public string LanguageCode { get; set; }

        [Option("unsigned", HelpText = nameof(Lang.CommandLineParser_DigitalSignatureHelpTxt), ResourceType = typeof(Lang))]
        public bool DisableDigitalSignatureVerification { get; set; }

        #region Passive Mode Properties
        public bool PassiveMode { get; set; }

        [Option("nodrv", HelpText = nameof(Lang.CommandLineParser_NoDriverHelpTxt), ResourceType = typeof(Lang))]
        public bool NoDriver { get; set; }

        [Option("nogfxdrv",
            Required = false,
            Default = false,
            HelpText = nameof(Lang.CommandLineParser_NoGfxDriverHelpTxt),
            ResourceType = typeof(Lang))]
        public bool NoGfxDriver { get; set; }
        #endregion

        [Option("autoinstall", Required = false, Default = null, Hidden = true, 
            HelpText = nameof(Lang.CommandLineParser_AutoInstallModeHelpTxt), ResourceType = typeof(Lang))]
        public string AutoInstallMode { get; set; }

        [Option("ver", HelpText = nameof(Lang.CommandLineParser_VersionHelpTxt), ResourceType = typeof(Lang))]
        public bool ShowVersion { get; set; }
        
        /// <summary>
        /// Kept as a raw string; after parsing, the whole Switches object, this value included, is
        /// handed to ResCodeCustomChecker as one of the custom checks.
        /// </summary>
        [Option("res", MetaValue = "<axbxcxd>", Required = false, Default = null, 
            HelpText = nameof(Lang.CommandLineParser_ResolutionChangeHelpTxt), ResourceType = typeof(Lang))]
        public string ResCode { get; set; }

        #region Silent / SilentFresh Mode Properties
        public bool SilentMode { get; set; }
        public bool SilentFreshMode { get; set; }
        #endregion

        [Option('?', "help", Default = false, 
            HelpText = nameof(Lang.CommandLineParser_HelpText), ResourceType = typeof(Lang))]
        public bool Help { get; set; }
        #endregion

        #region MUP Mode Properties
        /// <summary>
        /// The MUP properties carry no Option attribute, so no command-line text sets them.
        /// </summary>
        public bool NoExtras { get; set; }
        public string SpecialMupMode { get; set; }
        #endregion
    }
}
