using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommandLine;
using CommandLine.Text;
using Installer.Core.Resources.Languages;

namespace Installer.Models.Multilingualism
{
    /// <summary>
    /// The command line parser's sentences (help headings and parsing errors) taken from Lang, so
    /// they follow the UI language. CommandLinePreparer installs it as SentenceBuilder.Factory.
    /// </summary>
    public class LocalizableSentenceBuilder : SentenceBuilder
    {
        /// <summary>
        /// Each sentence is a Func read when the parser uses it. A culture change made after the
        /// factory is installed still shows in later help and error texts.
        /// </summary>
        public override Func<string> RequiredWord => () => Lang.CommandLineParser_RequiredWord;

        public override Func<string> OptionGroupWord => () => Lang.CommandLineParser_OptionGroupWord;

        public override Func<string> ErrorsHeadingText => () => Lang.CommandLineParser_ErrorsHeading;

        public override Func<string> UsageHeadingText => () => Lang.CommandLineParser_UsageHeading;

        /// <summary>
        /// True when help is offered as a dashed option rather than as a verb.
        /// </summary>
        public override Func<bool, string> HelpCommandText
            => isOption => isOption ? Lang.CommandLineParser_HelpCommandOption : Lang.CommandLineParser_HelpCommandVerb;

        /// <summary>
        /// The same text whether version is offered as an option or as a verb.
        /// </summary>
        public override Func<bool, string> VersionCommandText => _ => Lang.CommandLineParser_VersionCommand;

        /// <summary>
        /// Help and version requests and mutually exclusive sets give an empty text here: the
        /// parser reports sets through FormatMutuallyExclusiveSetErrors.
        /// </summary>
        public override Func<Error, string> FormatError => error => error switch
        {
            BadFormatTokenError e => Format(Lang.CommandLineParser_BadFormatTokenError, e.Token),
            MissingValueOptionError e => Format(Lang.CommandLineParser_MissingValueOptionError, e.NameInfo.NameText),
            UnknownOptionError e => Format(Lang.CommandLineParser_UnknownOptionError, e.Token),
            MissingRequiredOptionError e => Format(Lang.CommandLineParser_MissingRequiredOptionError, e.NameInfo.NameText),
            BadFormatConversionError e => Format(Lang.CommandLineParser_BadFormatConversionError, e.NameInfo.NameText),
            SequenceOutOfRangeError e => Format(Lang.CommandLineParser_SequenceOutOfRangeError, e.NameInfo.NameText),
            BadVerbSelectedError e => Format(Lang.CommandLineParser_BadVerbSelectedError, e.Token),
            NoVerbSelectedError => Lang.CommandLineParser_NoVerbSelectedError,
            RepeatedOptionError e => Format(Lang.CommandLineParser_RepeatedOptionError, e.NameInfo.NameText),
            SetValueExceptionError e => Format(Lang.CommandLineParser_SetValueExceptionError, e.NameInfo.NameText, e.Exception.Message),
            InvalidAttributeConfigurationError => Lang.CommandLineParser_InvalidAttributeConfigurationError,
            MissingGroupOptionError e => Format(Lang.CommandLineParser_MissingGroupOptionError, e.Group, string.Join(", ", e.Names.Select(n => n.NameText))),
            GroupOptionAmbiguityError e => Format(Lang.CommandLineParser_GroupOptionAmbiguityError, e.NameInfo.NameText),
            MultipleDefaultVerbsError => Lang.CommandLineParser_MultipleDefaultVerbsError,
            _ => string.Empty,
        };

        /// <summary>
        /// One line per set: the set's options and the options of the other sets they collide
        /// with, e.g. "'silent', 'passive'".
        /// </summary>
        public override Func<IEnumerable<MutuallyExclusiveSetError>, string> FormatMutuallyExclusiveSetErrors => errors =>
        {
            // One group per set name, so each set gives one line. ToList keeps the groups so the
            // query inside does not regroup for every set.
            var errorsBySet = errors.GroupBy(e => e.SetName).ToList();

            return string.Join(Environment.NewLine, errorsBySet.Select(set =>
            {
                string names = string.Join(", ", set.Select(e => $"'{e.NameInfo.NameText}'"));
                // Say set A holds silent and set B holds passive. A's line then names 'silent'
                // against 'passive', and B's the other way round. Distinct drops a name met in
                // more than one other set.
                string incompatibleNames = string.Join(", ", errorsBySet
                    .Where(other => other.Key != set.Key)
                    .SelectMany(other => other)
                    .Select(e => $"'{e.NameInfo.NameText}'")
                    .Distinct());

                return Format(Lang.CommandLineParser_MutuallyExclusiveSetError, names, incompatibleNames);
            }));
        };

        /// <summary>
        /// Arguments are formatted with CurrentCulture. ChangeUiCulture sets only the UI cultures,
        /// so it does not change this.
        /// </summary>
        private static string Format(string format, params object[] args) => string.Format(CultureInfo.CurrentCulture, format, args);
    }
}
