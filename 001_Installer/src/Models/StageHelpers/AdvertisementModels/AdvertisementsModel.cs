using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Resources.Languages;
using Installer.Models.Extensions;
using Installer.Utilities.AdvertsReader;
using Installer.Utilities.AdvertsReader.AdvertsImagesReader;

namespace Installer.Models.StageHelpers.AdvertisementModels
{
    /// <summary>
    /// The adverts shown during installation: image adverts when there are any, otherwise the
    /// interesting facts. ChangeAdvert moves each list on to its next element, wrapping around.
    /// </summary>
    public class AdvertisementsModel
    {
        private readonly IList<AdvertImageModel> _advertImages;
        private readonly IList<AdvertFactModel> _advertFacts;
        private int _currentImageIndex;
        private int _currentFactIndex;

        private AdvertisementsModel(IList<AdvertImageModel> advertImages, IList<AdvertFactModel> advertFacts)
        {
            _advertImages = advertImages ?? new List<AdvertImageModel>();
            _advertFacts = advertFacts ?? new List<AdvertFactModel>();
        }

        /// <summary>
        /// Culture name of the UI language, e.g. "en-US"; adverts are read for this language.
        /// </summary>
        public static string ImageAdvertsLanguage => (Lang.Culture ?? CultureInfo.CurrentUICulture).Name;

        /// <summary>
        /// Waits for both readers, which cache what they read, so a second model costs no new read.
        /// </summary>
        public static async Task<AdvertisementsModel> CreateAsync()
        {
            IList<AdvertImageModel> advertImages = await AdvertsImagesReader.AdvertImageModels.ConfigureAwait(false);
            IList<AdvertFactModel> advertFacts = await AdvertsFactsReader.AdvertFactModels.ConfigureAwait(false);

            return new AdvertisementsModel(advertImages, advertFacts);
        }

        public DisplayedAdvertsTypes DisplayedAdvertType
            => _advertImages.Any() ? DisplayedAdvertsTypes.Images
             : _advertFacts.Any() ? DisplayedAdvertsTypes.InterestingFacts
             : DisplayedAdvertsTypes.None;

        /// <summary>
        /// Null when there are no facts.
        /// </summary>
        public AdvertFactModel CurrentAdvertFact => _advertFacts.ElementAtOrDefault(_currentFactIndex);

        /// <summary>
        /// Null when there are no image adverts.
        /// </summary>
        public AdvertImageModel CurrentAdvertImageModel => _advertImages.ElementAtOrDefault(_currentImageIndex);

        public void SetAdvertsToFirstAvailableElements()
        {
            _currentImageIndex = 0;
            _currentFactIndex = 0;
        }

        public void ChangeAdvert()
        {
            _currentImageIndex = _advertImages.GetNextElementIndex(_currentImageIndex);
            _currentFactIndex = _advertFacts.GetNextElementIndex(_currentFactIndex);
        }
    }
}
