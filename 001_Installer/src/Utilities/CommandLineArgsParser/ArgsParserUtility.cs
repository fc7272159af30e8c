/*
 * Turns the process command line into a Switches object: PrepareArgs rewrites slash and
 * bundled-dash forms, the CommandLine library binds the result, and on success
 * ArgsParserCustomChecker runs further checks. ParseResult must run first; it sets ParserResult,
 * ParserSummaryResult, ParsedSwitches and the stored error message that the help methods and
 * DisplayHelp read.
 */
namespace Installer.Utilities.CommandLineArgsParser
{
    #region Imports

    using CommandLine;
    using CommandLine.Text;
    using Core.Managers;
    using Core.Resources.Languages;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ArgsParserCustomChecker;
    using ArgsParserSwitches;

    #endregion Imports

    public class ArgsParserUtility : SingletonBase<ArgsParserUtility>
    {
        #region Member variables
        private string _errorMessageWhenParseFailed;
        #endregion

        #region Properties
        /// <summary>
        /// Element zero of GetCommandLineArgs is the program path, so it is skipped; the property
        /// is virtual, so a subclass can supply another list.
        /// </summary>
        public virtual ICollection<string> RawArgs { get; } = Environment.GetCommandLineArgs().Skip(1).ToList();
        public ParserResultType? ParserSummaryResult { get; private set; }
        /// <summary>
        /// Starts with all defaults and is replaced only when both the library and the custom
        /// checks accept the input; ParserSummaryResult stays null until ParseResult runs.
        /// </summary>
        public Switches ParsedSwitches { get; private set; } = new();
        private ParserResult<Switches> ParserResult { get; set; }
        #endregion

        public string GenerateHelpText()
        {
            try
            {
                // With no ParserResult there is nothing to build help from, so the stored or
                // generic message is returned; otherwise the built-in help and version lines are
                // turned off, parse errors are listed and the text wraps at 80 columns.
                return ParserResult == null
                    ? _errorMessageWhenParseFailed ?? Lang.CommandLineParser_InvalidCmdParameters
                    : HelpText.AutoBuild(ParserResult, h =>
                    {
                        h.AutoHelp = false;
                        h.AutoVersion = false;
                        return HelpText.DefaultParsingErrorsHandler(ParserResult, h);
                    }, e => e, false, 80);
            }
            catch (Exception)
            {
                return Lang.CommandLineParser_InvalidCmdParameters;
            }
        }

        public string GenerateHelpText(string customErrorMsg)
        {
            try
            {
                if (ParserResult == null)
                {
                    return customErrorMsg;
                }

                HelpText autoBuildHelp = HelpText.AutoBuild(ParserResult, h =>
                {
                    h.AutoHelp = false;
                    h.AutoVersion = false;
                    return HelpText.DefaultParsingErrorsHandler(ParserResult, h);
                }, e => e, false, 80);

                // The custom message sits on its own line above the generated help.
                return string.Join(Environment.NewLine, customErrorMsg, autoBuildHelp);
            }
            catch (Exception)
            {
                return _errorMessageWhenParseFailed ?? Lang.CommandLineParser_InvalidCmdParameters;
            }
        }

        public void DisplayHelp()
        {
            ConsoleManager.WriteLine(string.Empty, textColor: ConsoleColor.White, backgroundColor: ConsoleColor.Black);
            // A stored message exists only after a custom check failed or parsing threw; a plain
            // library parse error leaves it null, so only the library's error listing is shown.
            ConsoleManager.WriteLine(_errorMessageWhenParseFailed != null
                    ? GenerateHelpText(_errorMessageWhenParseFailed)
                    : GenerateHelpText(), textColor: ConsoleColor.White, backgroundColor: ConsoleColor.Black);
            ConsoleManager.WaitForEnterKey();
        }

        public void ParseResult()
        {
            try
            {
                ICollection<string> adjustedArgs = PrepareArgs() ?? new List<string>();

                // With no arguments a single space is parsed; a stray value binds to nothing, so
                // an empty command line ends Parsed. AutoHelp is off, so --help sets Help like -?.
                Parser parser = new(settings => settings.AutoHelp = false);
                ParserResult = adjustedArgs.Count > 0 ? parser.ParseArguments<Switches>(adjustedArgs) : parser.ParseArguments<Switches>(new[] { " " });
                ParserResult.WithParsed(opt =>
                    {
                        // The custom checkers get the prepared list, not the single space, so an
                        // empty command line passes the empty-argument check.
                        RunCustomCheckerAndIfSSuccessfulSetSwitches(opt, adjustedArgs);
                });
                ParserResult.WithNotParsed(_ =>
                {
                    ParserSummaryResult = ParserResultType.NotParsed;
                });
            }
            catch (Exception)
            {
                // If the exception came after ParserResult was assigned, ParserResult stays set
                // and help is still built from it.
                _errorMessageWhenParseFailed = Lang.CommandLineParser_InvalidCmdParameters;
                ParserSummaryResult = ParserResultType.NotParsed;
            }
        }

        private void RunCustomCheckerAndIfSSuccessfulSetSwitches(Switches switches,
            ICollection<string> adjustedArgs)
        {
            var customChecker = new ArgsParserCustomChecker.ArgsParserCustomChecker(adjustedArgs, switches);

            // On failure, the message of the first failing checker is stored for DisplayHelp, and
            // ParsedSwitches keeps its previous value.
            if (customChecker.IsCustomParseSuccessful())
            {
                ParsedSwitches = switches;
                ParserSummaryResult = ParserResultType.Parsed;
            }
            else
            {
                ParserSummaryResult = ParserResultType.NotParsed;
                _errorMessageWhenParseFailed = customChecker.GetErrorMessageOnError();
            }
        }

        private ICollection<string> PrepareArgs()
        {
            var adjArgs = new List<string>();

            if (RawArgs.Count == 0)
            {
                return adjArgs;
            }

            // Each argument is rewritten by its prefix: "-bo" becomes "-b" "-o", "/b" becomes
            // "-b", "/reboot" becomes "--reboot", a lone "/" is dropped, and "--x", "-b", "-" and
            // plain values such as "en-US" pass unchanged.
            foreach (string currentArg in RawArgs.ToArray())
            {
                if (currentArg.StartsWith("--", StringComparison.OrdinalIgnoreCase))
                {
                    adjArgs.Add(currentArg);
                    continue;
                }

                // Any dash argument longer than two characters is split into one option per
                // character, so "-g" "de" works while "-gde" becomes "-g" "-d" "-e".
                if (currentArg.StartsWith("-", StringComparison.Ordinal) && currentArg.Length > 2)
                {
                    List<string> arbitraryArgs = currentArg.Skip(1).Select(arg => string.Concat("-", arg)).ToList();
                    adjArgs.AddRange(arbitraryArgs);
                    continue;
                }

                if (currentArg.StartsWith("/", StringComparison.Ordinal))
                {
                    if (currentArg.Length == 2)
                    {
                        adjArgs.Add($"-{string.Concat(currentArg.Skip(1).ToArray())}");
                        continue;
                    }

                    // Values that start with a slash are rewritten too, so "/x.log" becomes
                    // "--x.log".
                    if (currentArg.Length > 2)
                    {
                        adjArgs.Add($"--{string.Concat(currentArg.Skip(1).ToArray())}");
                        continue;
                    }

                    continue;
                }

                adjArgs.Add(currentArg);
            }

            return adjArgs;
        }
    }
}
