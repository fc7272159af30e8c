using Installer.Core.Models;
using Installer.Utilities.AdvertsReader.AdvertsImagesReader.ImageReaders;
using Installer.Models.StageHelpers.AdvertisementModels;
using System;
using System.Collections.Generic;
using Installer.Core.Utilities.Logging;

namespace Installer.Utilities.AdvertsReader.AdvertsImagesReader
{
    public class AdvertsImagesReader
    {
        /// <summary>
        /// Readers are tried in list order; the first one that yields at least one advert wins, so
        /// put the preferred source first.
        /// </summary>
        private static readonly ICollection<Func<string, IImageReader>> ImageReadersDefinitions = new List<Func<string, IImageReader>>
        {
            // NETSTORAGE IMAGE READER DEFINITION
            (string lang) => new GamePlayNetStorageImageReader(lang),
            // INSTALLER DIRECTORY IMAGE READER DEFINITION (adverts shipped with the installer)
            (string lang) => new InstallerDirectoryImageReader(lang)
        };

        /// <summary>
        /// Create image reader like on the Definition above. The instance will read adverts through the image readers in order of the definition above.
        /// After reading the adverts, they are cached so that the next time adverts should be read, it does not need to read it from the source again.
        /// </summary>
        public static AsyncLazy<IList<AdvertImageModel>> AdvertImageModels { get; } = new AsyncLazy<IList<AdvertImageModel>>(async () =>
        {
            // Any exception from a reader ends the whole loop, so later readers are not tried
            // after a failure that escapes a reader.
            try
            {
                foreach (var imageReader in ImageReadersDefinitions)
                {
                    // At most three adverts are requested from each reader.
                    var imageAdverts = await imageReader(AdvertisementsModel.ImageAdvertsLanguage).GetAdvertsImagesAsync(3)
                        .ConfigureAwait(false);
                    if (imageAdverts.Count > 0)
                    {
                        return imageAdverts;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while loading image advert models");
            }

            // Reached when every reader returned nothing or one threw; callers always get a list,
            // never null.
            return new List<AdvertImageModel>();
        });
    }
}
