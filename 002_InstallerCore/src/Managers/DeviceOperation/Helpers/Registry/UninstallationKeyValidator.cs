/*
 * Checks that an uninstall key name contains a braced group of 8-4-4-4-12 word characters; the
 * pattern is not anchored, so surrounding text still matches.
 */
using System.Text.RegularExpressions;

namespace Installer.Core.Managers.DeviceOperation.Helpers.Registry
{
    public static class UninstallationKeyValidator
    {
        public static string CorrectKeyFormatExample => "{61EDE4EB-E98C-47FE-BDA0-783067AE9770}";

        public static bool VerifyKeyName(string uninstallKeyName)
        {
            return Regex.IsMatch(uninstallKeyName, @"\{\w{8}\-\w{4}\-\w{4}\-\w{4}\-\w{12}\}");
        }
    }
}
