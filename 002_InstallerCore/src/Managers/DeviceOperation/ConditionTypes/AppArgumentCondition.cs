/*
 * Builds conditions on whether the installer process was started with a given switch. The two
 * factories choose the plain or the negated form. The base class inverts the result of
 * IsPositiveConditionSatisfied for the negated form.
 */
using System;
using System.Linq;

namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    /// <summary>
    /// Checks the process command line for a switch given as --name, -name or /name, with
    /// case-sensitive matching of the name.
    /// </summary>
    public class AppArgumentCondition : Condition
    {
        private readonly string _expectedArgName;

        private AppArgumentCondition(string expectedArgName, bool isNegativeTest = false) : base(isNegativeTest)
        {
            _expectedArgName = expectedArgName;
        }

        public static AppArgumentCondition ArgumentExists(string expectedArgName)
        {
            return new AppArgumentCondition(expectedArgName, false);
        }

        public static AppArgumentCondition ArgumentDoesNotExist(string expectedArgName)
        {
            return new AppArgumentCondition(expectedArgName, true);
        }

        public override string ToString()
            => IsNegativeTest ? $"installer is executed without the \"{_expectedArgName}\" argument" : $"installer is executed with the \"{_expectedArgName}\" argument";

        protected override bool IsPositiveConditionSatisfied()
        {
            // Element 0 of GetCommandLineArgs is the program path, so it is skipped and a program
            // whose name equals the switch cannot match.
            var argsWithoutAppPath = Environment.GetCommandLineArgs().Skip(1);
            // TrimStart removes every leading '-' or '/' in any mix, so "-/name" also matches. The
            // rest must equal the name exactly, so "--name=1" does not match "name".
            return argsWithoutAppPath.Select(arg => arg.TrimStart('-', '/')).Contains(_expectedArgName);
        }
    }
}
