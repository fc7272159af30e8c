/*
 * Rejects an adjusted argument list that holds a null or whitespace-only entry, or a bare "-" or
 * "--", because no option can bind to these; the failure message is a fixed resource string.
 */
namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    #region Imports

    using System;
    using Core.Resources.Languages;
    using System.Collections.Generic;
    using System.Linq;

    #endregion Imports

    public class GeneralArgsCustomChecker : ICustomParserChecker
    {
        #region Member Variables
        private readonly ICollection<string> _adjustedArgs;
        #endregion

        #region Constructor
        public GeneralArgsCustomChecker(ICollection<string> adjustedArgs)
        {
            _adjustedArgs = adjustedArgs ?? throw new ArgumentNullException(nameof(adjustedArgs));
        }
        #endregion

        #region Public Methods
        public string GenerateMessageOnError()
        {
            return Lang.CommandLineParser_EmptyArgumentError;
        }

        public bool IsParsingSuccessful()
        {
            // An empty list passes, since every Any is false, while "-b -" fails on its second
            // entry; a null is caught by the first test, and || keeps the later lambdas from
            // running.
            if (_adjustedArgs.Any(string.IsNullOrWhiteSpace)
                || _adjustedArgs.Any(arg => arg.Equals("-", StringComparison.OrdinalIgnoreCase))
                || _adjustedArgs.Any(arg => arg.Equals("--", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
