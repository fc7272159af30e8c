namespace Installer.Core.Utilities
{
    /// <summary>
    /// DebugVisualStudio is first, so default(StartUpModeType) is DebugVisualStudio, not Undefined;
    /// assign Undefined explicitly when the mode is unknown.
    /// </summary>
    public enum StartUpModeType
    {
        /// <summary>
        /// The default Mode, even so the undefined state is also fully justified.
        /// </summary>
        DebugVisualStudio,

        /// <summary>
        /// Run from Windows Explorer.
        /// </summary>
        WindowsExplorer,

        /// <summary>
        /// Run from the Command Line Prompt.
        /// </summary>
        CommandLinePrompt,

        /// <summary>
        /// Run from Windows PowerShell.
        /// </summary>
        WindowsPowerShell,

        /// <summary>
        /// Undefined, that means - UX start up = can no mode be decided.
        /// </summary>
        Undefined,
    }
}
