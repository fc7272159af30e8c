namespace Installer.Models
{
    /// <summary>
    /// Texts of the warning dialog; each flag shows or hides one of its buttons.
    /// </summary>
    public class WarningDialogBoxModel
    {
        public string Header { get; set; }
        public string Description { get; set; }
        public bool IsYesButtonVisible { get; set; }
        public bool IsNoButtonVisible { get; set; }
        public bool IsCancelButtonVisible { get; set; }
        public bool IsOkButtonVisible { get; set; }
    }
}
