using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using CommandLine;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Utilities.AppStartupOperationManager.OtherOperations;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker;
using Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Utilities.SpecialModeSelector;
using Installer.Utilities.SpecialModeSelector.Modes;
using Xunit;

namespace Installer.Tests.App
{
    /// <summary>
    /// The program reads its switches once, through the ArgsParserUtility singleton, whose RawArgs
    /// hold the process arguments; the tests put their own arguments there. Every class that
    /// parses through the singleton belongs to this collection, so they never run at once.
    /// </summary>
    [Collection(Name)]
    public class CommandLineTests
    {
        public const string Name = "ArgsParserUtility singleton";

        private static readonly string SystemFolderLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "system.log");

        /// <summary>
        /// Starts the program's command-line step (CommandLinePreparer) on the given arguments, as
        /// App.InitialiseApp does; true when they parse.
        /// </summary>
        internal static bool Prepare(params string[] args)
        {
            SetArgs(args);
            return new CommandLinePreparer().Execute();
        }

        internal static void SetArgs(params string[] args)
        {
            ICollection<string> rawArgs = ArgsParserUtility.Instance.RawArgs;
            rawArgs.Clear();
            foreach (string arg in args)
            {
                rawArgs.Add(arg);
            }
        }

        public static TheoryData<string[], Func<Switches, bool>> AcceptedArgs => new()
        {
            { new[] { "/b" }, s => s.RebootRequired && !s.Overwrite },
            { new[] { "-bo" }, s => s.RebootRequired && s.Overwrite },
            { new[] { "/reboot", "--unsigned" }, s => s.RebootRequired && s.DisableDigitalSignatureVerification },
            { new[] { "-g", "en-US" }, s => s.LanguageCode == "en-US" },
            { new[] { "-v", @"EXTRACTDRIVERS=C:\out" }, s => s.SpecialMupMode == @"EXTRACTDRIVERS=C:\out" },
            { new[] { "-s", "-f", "--noExtras" }, s => s.SilentMode && s.SilentFreshMode && s.NoExtras },
        };

        [Theory]
        [MemberData(nameof(AcceptedArgs))]
        public void AcceptedArgsParseIntoSwitches(string[] args, Func<Switches, bool> expected)
        {
            Prepare(args);
            Assert.Equal(ParserResultType.Parsed, ArgsParserUtility.Instance.ParserSummaryResult);
            Assert.True(expected(ArgsParserUtility.Instance.ParsedSwitches));
        }

        /// <summary>
        /// Each checker group with a value it refuses: the arguments, the switches the parser makes
        /// of them, and the message shown above the help.
        /// </summary>
        public static TheoryData<string[], Switches, string> RefusedValues => new()
        {
            { new[] { "-b", "-" }, new Switches { RebootRequired = true }, Lang.CommandLineParser_EmptyArgumentError },
            { new[] { "-g", "xx-XX" }, new Switches { LanguageCode = "xx-XX" }, Lang.CommandLineParser_LanguageCodeError + Environment.NewLine + "en-US" },
            { new[] { "--report", "run.doc" }, new Switches { Report = "run.doc" }, Lang.CommandLineParser_LogFilePathInvalidFormatError },
            { new[] { "-v", "LOGFILE=run.doc" }, new Switches { SpecialMupMode = "LOGFILE=run.doc" }, Lang.CommandLineParser_LogFilePathInvalidFormatError },
            { new[] { "--report", SystemFolderLog }, new Switches { Report = SystemFolderLog }, Lang.CommandLineParser_LogFilePathInvalidLocationError },
            { new[] { "-v", @"UNPACK=C:\out" }, new Switches { SpecialMupMode = @"UNPACK=C:\out" }, Lang.CommandLineParser_MupModeError },
        };

        [Theory]
        [MemberData(nameof(RefusedValues))]
        public void EachCheckerRefusesItsBadValueWithItsMessage(string[] args, Switches switches, string message)
        {
            SetArgs(args);
            ArgsParserUtility.Instance.ParseResult();
            var checker = new ArgsParserCustomChecker(args, switches);

            Assert.Equal(ParserResultType.NotParsed, ArgsParserUtility.Instance.ParserSummaryResult);
            Assert.False(checker.IsCustomParseSuccessful());
            Assert.Equal(message, checker.GetErrorMessageOnError());
        }

        [Theory]
        [InlineData(typeof(OnlyVersionMode), "--ver")]
        [InlineData(typeof(PassiveMode), "-p")]
        [InlineData(typeof(SilentMode), "-s", "-u")]
        [InlineData(typeof(ExtractDriversMupMode), "-v", @"EXTRACTDRIVERS=C:\out")]
        [InlineData(null, "-b")]
        public void TheOneModeASwitchAsksForIsPicked(Type mode, params string[] args)
        {
            Assert.True(Prepare(args));

            var selection = new SpecialModesSelectionUtility();

            Assert.Equal(mode, selection.ModeToBeExecuted?.GetType());
            Assert.Equal(WinExitCodes.SUCCESS, selection.ExitCode);
        }

        [Fact]
        public void TwoCollidingModeSwitchesPickNoModeAndReportABadCommand()
        {
            Assert.True(Prepare("-s", "--ver"));

            var selection = new SpecialModesSelectionUtility();

            Assert.Null(selection.ModeToBeExecuted);
            Assert.Equal(WinExitCodes.ERROR_BAD_COMMAND, selection.ExitCode);
        }

        /// <summary>
        /// Every way of asking for help parses (so it doesn't end as a parse failure with its exit
        /// code), picks HelpMode, whose exit code is Success, and the help text lists the visible
        /// switches in their Lang texts and none of the hidden ones.
        /// </summary>
        [Theory]
        [InlineData("-?")]
        [InlineData("--help")]
        public void HelpIsPickedAndListsTheVisibleSwitchesFromLang(string helpSwitch)
        {
            Assert.True(Prepare(helpSwitch));

            var selection = new SpecialModesSelectionUtility();
            string helpText = Collapse(ArgsParserUtility.Instance.GenerateHelpText());

            Assert.IsType<HelpMode>(selection.ModeToBeExecuted);
            Assert.Equal(WinExitCodes.SUCCESS, selection.ExitCode);
            Assert.All(new[]
                {
                    Lang.CommandLineParser_ReportHelpTxt, Lang.CommandLineParser_RebootHelpTxt,
                    Lang.CommandLineParser_OverwriteHelpTxt, Lang.CommandLineParser_LanguageCodeHelpTxt,
                    Lang.CommandLineParser_DigitalSignatureHelpTxt, Lang.CommandLineParser_PassiveModeHelpTxt,
                    Lang.CommandLineParser_NoDriverHelpTxt, Lang.CommandLineParser_NoGfxDriverHelpTxt,
                    Lang.CommandLineParser_VersionHelpTxt, Lang.CommandLineParser_ResolutionChangeHelpTxt,
                    Lang.CommandLineParser_SilentModeHelpTxt, Lang.CommandLineParser_SilentModeFreshInstallHelpTxt,
                    Lang.CommandLineParser_SilentModeNoExtras, Lang.CommandLineParser_HelpText,
                },
                text => Assert.Contains(Collapse(text), helpText));
            Assert.All(new[]
                {
                    Lang.CommandLineParser_UninstallHelpTxt, Lang.CommandLineParser_NoUninstallHelpTxt,
                    Lang.CommandLineParser_AutoInstallModeHelpTxt,
                },
                text => Assert.DoesNotContain(Collapse(text), helpText));
        }

        /// <summary>
        /// The help text wraps at 80 columns; compare texts with their whitespace runs made one
        /// space.
        /// </summary>
        private static string Collapse(string text) => Regex.Replace(text, @"\s+", " ");
    }
}
