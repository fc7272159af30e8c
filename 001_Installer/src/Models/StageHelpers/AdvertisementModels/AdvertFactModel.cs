namespace Installer.Models.StageHelpers.AdvertisementModels
{
    /// <summary>
    /// One interesting-fact advert: its text.
    /// </summary>
    public class AdvertFactModel
    {
        public string Description { get; set; }
    }
}
