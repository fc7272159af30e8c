/*
 * Reads adverts bundled with the application for one language: manifest resource names show which
 * numbered PNG files exist for it, the names are sorted by number and turned into WPF resource
 * paths, and each is opened as a stream for an AdvertImageModel. The work runs on the thread pool,
 * and any exception is logged and gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Installer.Core.Utilities.Logging;
using Installer.Models;
using Installer.Models.StageHelpers.AdvertisementModels;
using Installer.Resources;

namespace Installer.Utilities.AdvertsReader.AdvertsImagesReader.ImageReaders
{
    public class InstallerDirectoryImageReader : IImageReader
    {
        private readonly string _languageCode;

        public InstallerDirectoryImageReader(string languageCode)
        {
            _languageCode = languageCode ?? throw new ArgumentNullException(nameof(languageCode));
        }

        public Task<List<AdvertImageModel>> GetAdvertsImagesAsync(int neededAdvertAmount) =>
            Task.Run(() =>
            {
                try
                {
                    // Manifest names only serve to discover the files; the streams themselves come
                    // from Application.GetResourceStream through pack URIs.
                    var allResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                    var neededAdvertImagesDirectory = GetAdvertImagesDirectory(_languageCode);
                    // Everything after the sort is lazy, so Take stops opening streams once
                    // neededAdvertAmount models exist.
                    return GetImageAdvertModelsWithImageOnly(
                            GetStreamsFromPaths(
                                GetValidImageSourcePathsAndOrderByFileNum(
                                    GetCorrectAdvertImagePaths(allResourceNames
                                        .Where(name => name.StartsWith(neededAdvertImagesDirectory, StringComparison.OrdinalIgnoreCase))
                                        .ToList()))))
                        .Take(neededAdvertAmount)
                        .ToList();
                }
                catch (Exception e)
                {
                    Logger.Exception(e, $"Something went wrong while getting " );
                }

                return new List<AdvertImageModel>();
            });

        /// <summary>
        /// e.g. "en-US" gives "Installer.Resources.Advertisement.Graphics.en_US.", with the hyphen
        /// turned into an underscore before prefix matching.
        /// </summary>
        private static string GetAdvertImagesDirectory(string languageCode) =>
            string.Format(CultureInfo.InvariantCulture, Constants.AdvertsImagesSubDirectoryTemplate, languageCode)
                .Replace(@"-", "_", StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<string> GetCorrectAdvertImagePaths(IEnumerable<string> advertImagePaths) =>
            advertImagePaths.Where(IsCorrectAdvertImageFile);

        private static IEnumerable<string> GetValidImageSourcePathsAndOrderByFileNum(IEnumerable<string> advertImagePaths) =>
            advertImagePaths.OrderBy(GetFileNumber).Select(ConvertToValidImageSourcePath);

        private static IEnumerable<Stream> GetStreamsFromPaths(IEnumerable<string> advertImagePaths) =>
            advertImagePaths
                .Select(i => Application.GetResourceStream(CreateUriForAdvertImage(i))?.Stream);

        /// <summary>
        /// Resources that yield no stream give null and are skipped.
        /// </summary>
        private static IEnumerable<AdvertImageModel> GetImageAdvertModelsWithImageOnly(IEnumerable<Stream> images) =>
            images.Where(i => i != null).Select(i => new AdvertImageModel(i));

        private static Uri CreateUriForAdvertImage(string subImagePath) =>
            new($@"pack://application:,,,/{subImagePath}", UriKind.Absolute);

        /// <summary>
        /// Only the last two dot segments are tested, so "...en_US.2.png" passes as "2.png" while
        /// "...en_US.logo.png" or "...en_US.2.jpg" fail; a name without a dot is tested whole.
        /// </summary>
        private static bool IsCorrectAdvertImageFile(string imagePath) =>
            Regex.IsMatch(imagePath.Contains(@".", StringComparison.OrdinalIgnoreCase)
                    ? string.Join('.', imagePath.Split(@".").TakeLast(2))
                    : imagePath,
                @"^\d+\.(?:png|PNG)$");

        /// <summary>
        /// Sorting by the parsed number puts 2.png before 10.png, which a string sort would not;
        /// the first run of digits followed by a dot and word characters in the path is used.
        /// </summary>
        private static int GetFileNumber(string filePath) =>
            int.Parse(Regex.Match(filePath, @"(?<FileIndex>\d+)\.\w+").Groups["FileIndex"].Value,
                NumberStyles.Any,
                CultureInfo.InvariantCulture);

        /// <summary>
        /// e.g. "Installer.Resources.Advertisement.Graphics.en_US.2.png" becomes
        /// "Resources/Advertisement/Graphics/en_US/2.png": the file name keeps its dot, the leading
        /// segment is dropped and the remaining segments become folders.
        /// </summary>
        private static string ConvertToValidImageSourcePath(string assemblyPath)
        {
            var imageFile = string.Join('.', assemblyPath.Split(@".").TakeLast(2));
            var pathWithoutFileName = assemblyPath.Split(@".").Take(assemblyPath.Split(@".").Length - 2).Skip(1);

            return string.Join('/', pathWithoutFileName) + "/" + imageFile;
        }
    }
}
