using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Installer.Core.Resources.Languages;

namespace Installer.Models.Multilingualism
{
    /// <summary>
    /// The program's UI languages. An instance is the data of App.xaml's <c>LangResources</c>
    /// ObjectDataProvider (key <see cref="Constants.LanguageResourcesKey"/>): views bind a Lang text
    /// by its key, as <c>Path=Key</c> or <c>Path=[Key]</c>, and ChangeUiCulture refreshes the
    /// provider, so every bound text is read again in the new language.
    /// </summary>
    public class LanguageResources : DynamicObject
    {
        /// <summary>
        /// Lang.resx itself holds English (United States) strings; other cultures come from
        /// satellite assemblies.
        /// </summary>
        private static readonly CultureInfo NeutralResourcesCulture = new CultureInfo("en-US");

        /// <summary>
        /// The UI culture of the environment the program started in.
        /// </summary>
        public static CultureInfo EnvironmentCulture { get; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// The cultures the program has strings for: the neutral one and each culture with a
        /// satellite assembly of Lang.
        /// </summary>
        public static ICollection<CultureInfo> SupportedCultures { get; } = CultureInfo.GetCultures(CultureTypes.AllCultures)
            .Where(culture => !culture.Equals(CultureInfo.InvariantCulture)
                              && Lang.ResourceManager.GetResourceSet(culture, true, false) != null)
            .Prepend(NeutralResourcesCulture)
            .Distinct()
            .ToList();

        /// <summary>
        /// App.xaml's provider of this class; null before the application's resources exist.
        /// </summary>
        public static ObjectDataProvider ResourceProvider
            => Application.Current?.TryFindResource(Constants.LanguageResourcesKey) as ObjectDataProvider;

        /// <summary>
        /// The text of a Lang key in the current Lang culture; null for an unknown key.
        /// </summary>
        public string this[string key] => Lang.ResourceManager.GetString(key, Lang.Culture);

        /// <summary>
        /// Sets the culture of the Lang texts and of the UI threads, then refreshes the provider,
        /// which raises its DataChanged.
        /// </summary>
        public static void ChangeUiCulture(CultureInfo culture)
        {
            Lang.Culture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            ResourceProvider?.Refresh();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return result != null;
        }
    }
}
