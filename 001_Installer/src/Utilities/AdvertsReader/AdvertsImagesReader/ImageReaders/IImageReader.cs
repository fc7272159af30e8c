/*
 * Contract for sources of advert images, which asynchronously return a list of AdvertImageModel
 * for a requested count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Models.StageHelpers.AdvertisementModels;

namespace Installer.Utilities.AdvertsReader.AdvertsImagesReader.ImageReaders
{
    public interface IImageReader
    {
        Task<List<AdvertImageModel>> GetAdvertsImagesAsync(int neededAdvertAmount);
    }
}
