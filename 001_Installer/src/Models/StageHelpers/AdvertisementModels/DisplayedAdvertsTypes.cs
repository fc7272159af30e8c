/*
 * Kinds of advert content to display: none, interesting facts or images, with None as zero.
 */
namespace Installer.Models.StageHelpers.AdvertisementModels
{
    public enum DisplayedAdvertsTypes
    {
        None,
        InterestingFacts,
        Images
    }
}
