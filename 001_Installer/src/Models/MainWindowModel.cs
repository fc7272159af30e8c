namespace Installer.Models
{
    /// <summary>
    /// Main window data: which loading bar step is highlighted, whether the bar shows at all, and
    /// the version shown in the window (the program's own version until something sets another).
    /// </summary>
    public class MainWindowModel
    {
        public bool IsPreInstallStep { get; set; }
        public bool IsSetupStep { get; set; }
        public bool IsInstallStep { get; set; }
        public bool IsDoneStep { get; set; }
        public bool IsLoadingBar { get; set; }
        public string Version { get; set; } = typeof(MainWindowModel).Assembly.GetName().Version?.ToString();
    }
}
