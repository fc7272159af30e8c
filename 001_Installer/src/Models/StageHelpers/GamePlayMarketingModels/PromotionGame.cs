using System.Collections.Generic;

namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// One promoted game with its banners, one per language.
    /// </summary>
    public class PromotionGame
    {
        public string TitleName { get; set; }
        public List<PromotionBanner> PromotionBanners { get; set; } = new List<PromotionBanner>();
    }
}
