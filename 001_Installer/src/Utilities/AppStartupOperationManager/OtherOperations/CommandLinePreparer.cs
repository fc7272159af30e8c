/*
 * Prepares command-line parsing at startup: it installs a localizable sentence builder for the
 * parser's help and error texts, runs the shared parser, and succeeds only when a result exists
 * and is not NotParsed, showing help otherwise.
 */
using System;
using CommandLine;
using CommandLine.Text;
using Installer.Core.Utilities.Logging;
using Installer.Models.Multilingualism;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities.AppStartupOperationManager.OtherOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for preparing the command line parser.
    /// </summary>
    public class CommandLinePreparer : IStartupOperation
    {
        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            true;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                // The factory is set before parsing, so any help or error text produced afterwards
                // uses the localized sentences.
                SentenceBuilder.Factory = () => new LocalizableSentenceBuilder();
                ArgsParserUtility.Instance.ParseResult();

                if (ArgsParserUtility.Instance.ParserSummaryResult == ParserResultType.NotParsed)
                {
                    ArgsParserUtility.Instance.DisplayHelp();
                    // Because this operation asks for shutdown after failure, returning false
                    // makes the startup manager close the app.
                    return false;
                }
                else if (ArgsParserUtility.Instance.ParserSummaryResult is null)
                {
                    throw new InvalidOperationException("Parser is not initialized. Please use ParseResult method first.");
                }

                return true;
            }
            catch (Exception e)
            {
                // Before the logger is ready the exception is rethrown to the caller, since it
                // could not be logged here.
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while preparing command line parser.");
            }

            return false;
        }
    }
}
