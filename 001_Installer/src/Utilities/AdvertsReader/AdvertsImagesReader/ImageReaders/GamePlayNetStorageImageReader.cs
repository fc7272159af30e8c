/*
 * Builds image adverts from a remote promotion JSON: the catalog is downloaded and deserialized,
 * games with a banner in the requested language are kept, each game's banner image is downloaded
 * concurrently into memory, and up to the requested number of models is returned. Failures are
 * logged and absorbed, so a failed catalog gives an empty list and a failed game is left out. One
 * HttpClient serves the catalog and image requests, is owned by the instance and is released
 * through Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Installer.Core.Utilities.Logging;
using Installer.Models.StageHelpers.AdvertisementModels;
using Installer.Models.StageHelpers.GamePlayMarketingModels;

namespace Installer.Utilities.AdvertsReader.AdvertsImagesReader.ImageReaders
{
    public sealed class GamePlayNetStorageImageReader : IImageReader, IDisposable
    {
        private const string MasterPromotionJsonUrl = @"https://promotions.example/netstorage/MarketingMaterial.json";

        private readonly string _languageCode;
        /// <summary>
        /// The 5 second timeout applies to each request separately, the catalog and every image
        /// download.
        /// </summary>
        private readonly HttpClient _promotionClient = new HttpClient {Timeout = TimeSpan.FromSeconds(5)};
        private bool _disposedValue;

        public GamePlayNetStorageImageReader(string languageCode)
        {
            _languageCode = languageCode ?? throw new ArgumentNullException(nameof(languageCode));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async Task<List<AdvertImageModel>> GetAdvertsImagesAsync(int neededAdvertAmount)
        {
            try
            {
                var promoMaterial = await GetPromotionMaterialFromUrlAsync().ConfigureAwait(false);
                // GetFromJsonAsync yields null when the body is the JSON literal null; throwing
                // here routes that case to the catch below and an empty list.
                if (promoMaterial == null)
                {
                    throw new InvalidOperationException("Problem with deserializing promotion json.");
                }

                var promotionGames = GetPromotionGamesWithLangCode(promoMaterial);
                var imageAdvertModels = await CreateImageAdvertModelsAsync(promotionGames).ConfigureAwait(false);
                // Every matching game's image is downloaded before the count is cut, and since the
                // bag is filled in completion order, which games survive Take is not fixed.
                return imageAdvertModels.Take(neededAdvertAmount).ToList();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while getting adverts from game play net storage");
            }

            return new List<AdvertImageModel>();
        }

        private static Uri GetActionUriFromPromotionBanner(PromotionBanner promoBanner)
        {
            try
            {
                // A missing or malformed call-to-action URL, including a relative one that new
                // Uri(string) rejects, gives null, so the advert is kept but not clickable.
                var actionUriString = promoBanner?.Banner?.CallToAction?.Url;
                if (actionUriString == null)
                {
                    return null;
                }

                return new Uri(actionUriString);
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        private void Dispose(bool disposing)
        {
            // Keeps a second Dispose call from disposing the client again.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _promotionClient.Dispose();
                }

                _disposedValue = true;
            }
        }

        private Task<PromotionMaterial> GetPromotionMaterialFromUrlAsync() =>
            // The promotion material GamePlay sends to us consists of multiple strings which we can interpret as JSON.
            // Using HttpClient.GetFromJsonAsync we can get the contents from the url and immediately interpret them as JSON thanks to our model.
            _promotionClient.GetFromJsonAsync<PromotionMaterial>(new Uri(MasterPromotionJsonUrl));

        /// <summary>
        /// Language codes match case-insensitively, e.g. "en-us" equals "EN-US"; a game qualifies
        /// if any one of its banners matches.
        /// </summary>
        private IEnumerable<PromotionGame> GetPromotionGamesWithLangCode(PromotionMaterial promoMaterial) =>
            promoMaterial.Games.Where(g =>
                g.PromotionBanners.Any(b =>
                    b.LangCode.Equals(_languageCode, StringComparison.OrdinalIgnoreCase)));

        /// <summary>
        /// When a game has several banners in the language, the first one is used.
        /// </summary>
        private PromotionBanner GetFirstBannerWithNeededLanguage(
            IEnumerable<PromotionBanner> promotionBanners) =>
            promotionBanners.FirstOrDefault(p =>
                p.LangCode.Equals(_languageCode, StringComparison.OrdinalIgnoreCase));

        private async Task<List<AdvertImageModel>> CreateImageAdvertModelsAsync(
            IEnumerable<PromotionGame> promotionGames)
        {
            var imageAdvertModels = new ConcurrentBag<AdvertImageModel>();

            // All games are processed at once; the bag is thread-safe because continuations
            // resumed without a captured context may add from different threads.
            await Task.WhenAll(promotionGames.Select(async g =>
            {
                var imageAdvertModel = await CreateImageAdvertModelAsync(g).ConfigureAwait(false);
                // Failed games come back as null and are left out.
                if (imageAdvertModel != null)
                {
                    imageAdvertModels.Add(imageAdvertModel);
                }
            })).ConfigureAwait(false);

            return imageAdvertModels.ToList();
        }

        private async Task<AdvertImageModel> CreateImageAdvertModelAsync(PromotionGame promoGame)
        {
            try
            {
                var promoBannerWithCorrectLang = GetFirstBannerWithNeededLanguage(promoGame.PromotionBanners);
                if (promoBannerWithCorrectLang == null)
                {
                    // Thrown only to reach the logging catch, so the game yields null.
                    throw new InvalidOperationException(
                        $"The promotion game is not available in language {_languageCode ?? "NULL"}. Title name = \"{promoGame.TitleName ?? "NULL"}\".");
                }

                var advertImage = await GetImageFromPromotionBannerAsync(promoBannerWithCorrectLang)
                    .ConfigureAwait(false);
                // A banner whose image could not be obtained also ends here: the throw is logged
                // and the game yields null.
                return new AdvertImageModel(advertImage ?? throw new InvalidOperationException("Image of the advert is NULL."))
                {
                    UriToClickAction = GetActionUriFromPromotionBanner(promoBannerWithCorrectLang)
                };
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while creating image advert model.");
            }

            return null;
        }

        private async Task<Stream> GetImageFromPromotionBannerAsync(PromotionBanner promoBanner)
        {
            try
            {
                // Missing or malformed image URLs give null instead of an exception.
                var imageUriString = promoBanner?.PromotionImage?.Url;
                if (imageUriString == null)
                {
                    return null;
                }

                var imageUri = new Uri(imageUriString);
                return await DownloadImageFromUriAsync(imageUri).ConfigureAwait(false);
            }
            catch (UriFormatException)
            {
                return null;
            }
        }

        private async Task<MemoryStream> DownloadImageFromUriAsync(Uri uri)
        {
            MemoryStream imageMemoryStream = null;
            try
            {
                using var response = await _promotionClient.GetAsync(uri).ConfigureAwait(false);
                // A non-success status throws into the catch below, so the failure is logged and
                // the image is null.
                response.EnsureSuccessStatusCode();

                imageMemoryStream = new MemoryStream(); 
                await response.Content.CopyToAsync(imageMemoryStream).ConfigureAwait(false);
                // Rewound so the reader starts at the first byte; the stream is handed to the
                // caller, which owns it from here.
                imageMemoryStream.Seek(offset: 0, SeekOrigin.Begin);

                return imageMemoryStream;
            }
            catch (Exception ex)
            {
                // A partly filled stream is disposed on failure because it is not returned.
                if (imageMemoryStream != null)
                {
                    await imageMemoryStream.DisposeAsync().ConfigureAwait(false);
                }

                Logger.Exception(ex, "Something went wrong while downloading image from uri.");
            }

            return null;
        }
    }
}
