namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// A game's banner in one language (LangCode such as "en-US"): the image and the banner's
    /// call to action.
    /// </summary>
    public class PromotionBanner
    {
        public string LangCode { get; set; }
        public Banner Banner { get; set; }
        public PromotionImage PromotionImage { get; set; }
    }
}
