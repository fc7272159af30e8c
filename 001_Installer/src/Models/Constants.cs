namespace Installer.Models
{
    public static class Constants
    {
        public static string LanguageResourcesKey { get; } = "LangResources";
        /// <summary>
        /// Interesting-fact adverts longer than this many characters are expected to be cut or
        /// rejected.
        /// </summary>
        public static int MaxAdvertInterestingFactLength { get; } = 190;
        /// <summary>
        /// Class library uses the name of the class library, in this case the name of the class library is Installer
        /// Then it uses the namespace and subdirectories to get to the actual file /Resources/Advertisement/Graphics/locale/
        /// The string.Format in the code is the locale, this will be replaced by the actual language
        /// </summary>
        public static string AdvertsImagesSubDirectoryTemplate { get; } = $"Installer.Resources.Advertisement.Graphics.{{0}}.";
    }
}
