using System.Collections.Generic;

namespace Installer.Models.StageHelpers.GamePlayMarketingModels
{
    /// <summary>
    /// Root of the promotion JSON: the promoted games.
    /// </summary>
    public class PromotionMaterial
    {
        public List<PromotionGame> Games { get; set; } = new List<PromotionGame>();
    }
}
