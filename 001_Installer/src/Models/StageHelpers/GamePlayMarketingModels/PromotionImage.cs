namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// Address of the banner's image.
    /// </summary>
    public class PromotionImage
    {
        public string Url { get; set; }
    }
}
