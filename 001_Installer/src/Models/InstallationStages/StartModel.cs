/*
 * State of the start stage: whether the terms and conditions box is checked.
 */
namespace Installer.Models.InstallationStages
{
    public class StartModel
    {
        public bool IsTermsConditionsFieldChecked { get; set; }
    }
}
