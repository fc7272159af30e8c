/*
 * Checks the resolution code switch and, when it fails, lists the codes the display offers. A
 * missing ResCode passes. Otherwise the code is wrapped in a DisplaySetting and validated by
 * DisplaySettingsUtility. The error message is the localized text, then a new line, then the
 * available codes joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Installer.Core.Resources.Languages;
using Installer.Models;
using Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class ResCodeCustomChecker : ICustomParserChecker
    {
        #region Fields

        private readonly Switches _switches;

        #endregion

        #region Constructors

        public ResCodeCustomChecker(Switches switches)
        {
            _switches = switches ?? throw new ArgumentNullException(nameof(switches));
        }

        #endregion

        #region Implementation of ICustomParserChecker

        public string GenerateMessageOnError()
        {
            var resCodes = GetAvailableResCodes();

            return Lang.CommandLineParser_ResolutionCodeError + Environment.NewLine + string.Join(',', resCodes ?? new List<string>());
        }

        public bool IsParsingSuccessful()
        {
            var resCode = _switches?.ResCode;

            return resCode == null || DisplaySettingsUtility.IsSettingValid(new DisplaySetting(resCode));
        }

        private static IEnumerable<string> GetAvailableResCodes()
        {
            // A null mode list is treated as empty, and modes that ToResCode cannot convert are
            // skipped, so the list in the message can be empty.
            var availableDisplayModes = DisplaySettingsUtility.EnumAvailableDisplayModes() ?? new List<DisplaySetting>();

            foreach (var displaySetting in availableDisplayModes)
            {
                var resCode = DisplaySettingsUtility.ToResCode(displaySetting);

                if (resCode != null)
                {
                    yield return resCode;
                }
            }
        }

        #endregion
    }
}
