/*
 * Runs a fixed chain of extra checks over arguments that the command-line library has already
 * accepted, and keeps the error text of the first check that fails. The checkers are stored as
 * factories and are built only when IsCustomParseSuccessful runs, so each run gets fresh instances
 * bound to the current arguments and switches. GetErrorMessageOnError gives a meaningful result
 * only after that call.
 */
namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker
{
    #region Imports

    using Checkers;
    using Core.Resources.Languages;
    using System;
    using System.Collections.Generic;
    using ArgsParserSwitches;

    #endregion Imports

    public class ArgsParserCustomChecker
    {
        #region Member Variables
        /// <summary>
        /// Starts as the generic invalid-parameters text, so a failure caused by an exception, or a
        /// read before any check has run, still yields a message.
        /// </summary>
        private string _messageOnError = Lang.CommandLineParser_InvalidCmdParameters;
        private readonly ICollection<Func<ICustomParserChecker>> _customParserCheckers = 
            new List<Func<ICustomParserChecker>>();
        private readonly ICollection<string> _adjustedArgs;
        private readonly Switches _switches;
        #endregion

        #region Constructor
        public ArgsParserCustomChecker(ICollection<string> adjustedArgs, Switches switches)
        {
            _adjustedArgs = adjustedArgs ?? throw new ArgumentNullException(nameof(adjustedArgs));
            _switches = switches ?? throw new ArgumentNullException(nameof(switches));
            InitializeCustomCheckers();
        }
        #endregion

        #region Public Methods
        public bool IsCustomParseSuccessful()
        {
            try
            {
                // Checkers run in the order they were registered, and the loop stops at the first
                // failure, so later checkers never see input that an earlier one rejected.
                foreach (Func<ICustomParserChecker> invocationOfCustomChecker in _customParserCheckers)
                {
                    ICustomParserChecker checker = invocationOfCustomChecker();
                    if (!checker.IsParsingSuccessful())
                    {
                        _messageOnError = checker.GenerateMessageOnError() ??
                            Lang.CommandLineParser_InvalidCmdParameters;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // An exception while building or running a checker, or while it builds its
                // message, counts as failure but leaves the message at its default or earlier
                // value.
                return false;
            }
        }

        public string GetErrorMessageOnError()
        {
            return _messageOnError;
        }
        #endregion

        #region Helpers
        private void InitializeCustomCheckers()
        {
            _customParserCheckers.Add(
                () => new GeneralArgsCustomChecker(_adjustedArgs)
            );

            _customParserCheckers.Add(
                () => new LanguageCustomChecker(_switches)
            );

            _customParserCheckers.Add(
                () => new LogFileCustomChecker(_switches)
            );

            _customParserCheckers.Add(
                () => new MupModeCustomChecker(_switches)
            );

            _customParserCheckers.Add(
                () => new ResCodeCustomChecker(_switches)
            );
        }
        #endregion
    }
}
