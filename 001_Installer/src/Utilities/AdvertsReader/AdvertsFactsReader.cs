/*
 * Turns the verbal adverts JSON resource, a map from language code to a map of fact key to text,
 * into fact models for the current image-advert language. The lazy factory drives the whole path:
 * it fills the static cache from the resource stream unless the cache already holds entries,
 * checks that the language exists, then filters and sorts that language's entries. Any exception
 * is logged with the language code and, like an empty resource or an unknown language, yields an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;
using Installer.Models;
using Installer.Models.StageHelpers.AdvertisementModels;
using Installer.Resources;
using Newtonsoft.Json;

namespace Installer.Utilities.AdvertsReader
{
    /// <summary>
    /// Represents the class that can used to read the fact components from the resources.
    /// </summary>
    public static class AdvertsFactsReader
    {
        /// <summary>
        /// Cache of the parsed resource, keyed first by language code and then by fact key; it
        /// starts empty and is replaced as a whole by the loader.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _advertsFactsJson = new();

        /// <summary>
        /// Gets the adverts.
        /// </summary>
        /// <returns>A <see cref="IList{T}"/> with <see cref="AdvertFactModel"/> elements if success.</returns>
        public static AsyncLazy<IList<AdvertFactModel>> AdvertFactModels { get; } = new(async () =>
        {
            string languageCode = AdvertisementsModel.ImageAdvertsLanguage;

            try
            {
                await SetupAdvertsFactsResourceFileAsync().ConfigureAwait(false);

                // An empty cache at this point means the resource held no languages, so there is
                // nothing to convert.
                if (_advertsFactsJson.Count == 0)
                {
                    return new List<AdvertFactModel>();
                }

                // A language missing from the resource falls through to the empty list below
                // instead of reaching the dictionary indexer, which would throw.
                if (AdvertsFactsExistsInGivenLanguage(languageCode))
                {
                    return ConvertAdvertsFactsDictionaryToAdvertModels(GetAdvertsFactsForSpecificLanguage(languageCode));
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while getting adverts facts for language - \"{languageCode ?? "NULL"}\".");
            }

            return new List<AdvertFactModel>();
        });

        private static List<AdvertFactModel> ConvertAdvertsFactsDictionaryToAdvertModels(Dictionary<string, string> specifiedLanguageDictionary)
        {
            // Over-long texts are dropped, then facts are ordered by key as strings, so keys "1",
            // "10" and "2" come out in that order, not in numeric order.
            return specifiedLanguageDictionary
                .Where(keyValuePair => keyValuePair.Value.Length <= Constants.MaxAdvertInterestingFactLength)
                .OrderBy(adv => adv.Key)
                .Select(adv => new AdvertFactModel { Description = adv.Value }).ToList();
        }

        private static Task<string> ReadJsonFromFileAsync() =>
            ReadStreamToEndAsync(GetVerbalAdvertsJsonStream());

        private static Stream GetVerbalAdvertsJsonStream() =>
            Application.GetResourceStream(ResourcesConstants.VerbalAdvertsJson)?.Stream ??
                throw new InvalidOperationException("The stream of the adverts resource is NULL.");

        /// <summary>
        /// Disposing the reader also closes the resource stream it wraps.
        /// </summary>
        private static async Task<string> ReadStreamToEndAsync(Stream stream)
        {
            using StreamReader streamReader = new(stream);
            // The reader is disposed only after the read task finishes.
            return await streamReader.ReadToEndAsync().ConfigureAwait(false);
        }

        private static async Task SetupAdvertsFactsResourceFileAsync()
        {
            if (_advertsFactsJson.Count != 0)
            {
                return;
            }

            // Deserialization replaces the whole field, so an empty JSON object leaves the cache
            // empty and the next call reads the resource again.
            _advertsFactsJson = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(await ReadJsonFromFileAsync().ConfigureAwait(false));
        }

        private static Dictionary<string, string> GetAdvertsFactsForSpecificLanguage(string languageCode) =>
            _advertsFactsJson[languageCode];

        private static bool AdvertsFactsExistsInGivenLanguage(string languageCode) =>
            _advertsFactsJson.ContainsKey(languageCode);
    }
}
