namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// Where a click on the banner leads.
    /// </summary>
    public class CallToAction
    {
        public string Url { get; set; }
    }
}
