/*
 * A custom argument check that says whether parsing succeeded and builds an error message when it
 * did not.
 */
namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public interface ICustomParserChecker
    {
        bool IsParsingSuccessful();

        string GenerateMessageOnError();
    }
}
