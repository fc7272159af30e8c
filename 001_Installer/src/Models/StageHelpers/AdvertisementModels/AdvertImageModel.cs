using System;
using System.IO;

namespace Installer.Models.StageHelpers.AdvertisementModels
{
    /// <summary>
    /// One image advert: the image data and, when the advert has one, the link a click opens.
    /// </summary>
    public class AdvertImageModel
    {
        public AdvertImageModel(Stream imageStream)
        {
            ImageStream = imageStream ?? throw new ArgumentNullException(nameof(imageStream));
        }

        /// <summary>
        /// Kept open for the life of the model, because the advert is decoded again each time it
        /// comes round.
        /// </summary>
        public Stream ImageStream { get; }

        public Uri UriToClickAction { get; set; }
    }
}
