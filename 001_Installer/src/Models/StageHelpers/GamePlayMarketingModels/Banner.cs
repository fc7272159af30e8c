namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// Banner details: the call to action a click on the advert follows.
    /// </summary>
    public class Banner
    {
        public CallToAction CallToAction { get; set; }
    }
}
