/*
 * Accepts the special MUP mode switch when it is absent or when its text contains EXTRACTDRIVERS
 * or LOGFILE anywhere, ignoring case. Any other value fails with one fixed localized message. This
 * is a substring test only; the path after LOGFILE= is checked by LogFileCustomChecker.
 */
using System;

using Installer.Core.Resources.Languages;
using Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class MupModeCustomChecker : ICustomParserChecker
    {
        #region Fields

        private readonly Switches _switches;

        #endregion

        #region Constructors

        public MupModeCustomChecker(Switches switches)
        {
            _switches = switches ?? throw new ArgumentNullException(nameof(switches));
        }

        #endregion

        #region Implementation of ICustomParserChecker

        public string GenerateMessageOnError()
        {
            return Lang.CommandLineParser_MupModeError;
        }

        public bool IsParsingSuccessful()
        {
            var specialMupMode = _switches?.SpecialMupMode;

            return specialMupMode == null ||
                   IsValidExtractDriverMode(specialMupMode) ||
                   IsValidLogFileMode(specialMupMode);
        }

        #endregion

        private static bool IsValidLogFileMode(string specialMupMode)
        {
            // Contains, not StartsWith: "xLOGFILE" passes here, although LogFileCustomChecker
            // finds no log path in it.
            return specialMupMode.Contains("LOGFILE", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsValidExtractDriverMode(string specialMupMode)
        {
            return specialMupMode.Contains("EXTRACTDRIVERS", StringComparison.OrdinalIgnoreCase);
        }
    }
}
