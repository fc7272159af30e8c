namespace Installer.Utilities.SpecialModeSelector.Modes
{
    /// <summary>
    /// Holds constants used by modes as error messages or execution constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Collection of constants used by the <see cref="AutoInstallMode" />.
        /// </summary>
        #region Messages

        /// <summary>
        /// Message suggesting how to proceed further if the installer has no valid digital signature.
        /// </summary>
        public static string DriverDigitalSignatureMissingMessage => "If you want to skip digital signature validation of the drivers, use --unsigned parameter.";

        /// <summary>
        /// Message suggesting how to proceed further if the additional components of the installer have no valid digital signature.
        /// </summary>
        public static string ExtrasDigitalSignatureMissingMessage => "If you want to skip additional components installation, use --noExtras parameter.";

        /// <summary>
        /// Message suggesting on how to proceed further if the drivers of the installer are older than those currently installed.
        /// </summary>
        public static string DriverOverwriteMessage => "If you want to skip version check, use the --overwrite parameter.";

        /// <summary>
        /// Message shown when the drivers from the installer are the same as those currently installed.
        /// </summary>
        public static string TheSameDriverIsInstalledMessage => "The installer's drivers are the same as the one currently installed.";

        /// <summary>
        /// Message shown when the drivers from the installer are older than those currently installed.
        /// </summary>
        public static string OlderDriverMessage => "The installer's drivers are older than those currently installed.";

        /// <summary>
        /// Collection of constants used primarily by UI testers.
        /// </summary>
        #region Tester Constants

        /// <summary>
        /// Waiting time for certain actions, measured in milliseconds.
        /// </summary>
        public static int DefaultInstallerTimeoutInMs => 25000;

        /// <summary>
        /// Waiting interval for certain actions, measured in milliseconds.
        /// </summary>
        public static int DefaultInstallerIntervalInMs => 500;

        /// <summary>
        /// Waiting time for iterative search operations, measured in milliseconds.
        /// </summary>
        public static int DefaultWhileTimeoutInMs => 1000;

        /// <summary>
        /// Waiting time for iterative search operations, measured in milliseconds.
        /// </summary>
        public static int DefaultWhileIntervalInMs => 100;

        /// <summary>
        /// Maximum waiting time for operations that can take quite awhile, measured in minutes.
        /// </summary>
        public static int DefaultWaitUntilTimeoutInMin => 20;

        /// <summary>
        /// Waiting time for <see cref="IComponentTester.IsElementExists(System.Windows.Automation.AutomationElement)"/> operation, measured in seconds.
        /// </summary>
        public static int DefaultIsElementExistsTimeoutInSec => 2;

        /// <summary>
        /// AutomationId of the installer start window.
        /// </summary>
        public static string StartWindowAutomationId => "StartWindow";

        /// <summary>
        /// AutomationId of the installer main window.
        /// </summary>
        public static string MainWindowAutomationId => "MainWindow";

        #endregion

        #region Error Message Constants

        /// <summary>
        /// Error message for when an <see cref="System.Windows.Automation.AutomationElement"/> could not be found.
        /// </summary>
        public static string Error_NoAutomationElementLocated => "Element '{0}' could not be located";

        /// <summary>
        /// Error message for when the installer is not running.
        /// </summary>
        public static string Error_MustBeRunning => "Installer must be already running.";

        /// <summary>
        /// Error message for when the provided either argument is empty or null.
        /// </summary>
        public static string Error_EitherElementCannotBeEmptyOrNull => "The '{0}' or '{1}' argument cannot be empty or null.";

        /// <summary>
        /// Error message for when the provided argument is empty or null.
        /// </summary>
        public static string Error_ElementCannotBeEmptyOrNull => "The '{0}' argument cannot be empty or null.";
        #endregion
        #endregion

        #region Constants Used By Tests

        #region AutoInstallMode

        /// <summary>
        /// Character that is used to split console commands into key-value pairs.
        /// </summary>
        public static string AutoInstallMode_SplitSeparator => "=";

        #region Installation Operations

        /// <summary>
        /// String that represents a start over installation operation.
        /// </summary>
        public static string AutoInstallMode_InstallationType_StartOver => "StartOver";

        /// <summary>
        /// String that represents an update current installation operation.
        /// </summary>
        public static string AutoInstallMode_InstallationType_Update => "Update";

        /// <summary>
        /// String that represents an uninstall operation.
        /// </summary>
        public static string AutoInstallMode_InstallationType_Uninstall => "Uninstallation";
        #endregion


        #region Installation Stages
        /// <summary>
        /// String that represents the initialize installation stage.
        /// </summary>
        public static string AutoInstallMode_InstallationStage_StartInstallation => "Initialize";

        /// <summary>
        /// String that represents the successfully completed stage of an installation process.
        /// </summary>
        public static string AutoInstallMode_InstallationStage_Completed => "Completed";

        /// <summary>
        /// String that represents the failed stage of an installation process.
        /// </summary>
        public static string AutoInstallMode_InstallationStage_Failed => "Failed";

        #endregion
        #endregion

        #endregion
    }
}
