/*
 * Checks the -g language code against the cultures listed by LanguageResources.SupportedCultures;
 * leaving the switch out is accepted.
 */
namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    #region Imports

    using System;
    using Core.Resources.Languages;
    using System.Collections.Generic;
    using System.Linq;
    using ArgsParserSwitches;
    using Models.Multilingualism;

    #endregion Imports

    public class LanguageCustomChecker : ICustomParserChecker
    {
        #region Member variables
        private readonly Switches _switches;
        #endregion

        #region Constructor
        public LanguageCustomChecker(Switches switches)
        {
            _switches = switches ?? throw new ArgumentNullException(nameof(switches));
        }
        #endregion

        #region Public Methods
        public string GenerateMessageOnError()
        {
            // The message is the error text, then a line break, then every supported culture name
            // joined by commas with no spaces, so the user sees which values -g accepts.
            string message = Lang.CommandLineParser_LanguageCodeError + Environment.NewLine;
            List<string> acceptedCodes = LanguageResources.SupportedCultures
                .Select(culture => culture.Name).ToList();
            return message + string.Join(',', acceptedCodes);
        }

        public bool IsParsingSuccessful()
        {
            string languageCode = _switches?.LanguageCode;
            // Null means -g was not given at all, which is not an error.
            if (languageCode == null)
            {
                return true;
            }

            // Matching ignores case, so "EN-us" passes when a culture named "en-US" is supported.
            return LanguageResources.SupportedCultures.Any(culture =>
                culture.Name.Equals(languageCode, StringComparison.OrdinalIgnoreCase));
        }
        #endregion
    }
}
