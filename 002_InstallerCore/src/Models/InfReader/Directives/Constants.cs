/*
 * Holds the key names of INF directives as read-only string properties. The directive wrappers'
 * Condition predicates compare a line's key against these with OrdinalIgnoreCase, so the casing
 * written here does not limit matching, but changing a spelling changes which lines a wrapper
 * accepts.
 */
namespace Installer.Core.Models.InfReader.Directives
{
    /// <summary>
    /// Keys of the INF directives the reader looks for.
    /// </summary>
    public static class Constants
    {
        public static string SignatureDirectiveKey => "Signature";

        public static string ClassDirectiveKey => "Class";

        public static string ClassGuidDirectiveKey => "ClassGuid";

        public static string ProviderDirectiveKey => "Provider";

        public static string DriverVerDirectiveKey => "DriverVer";

        public static string LayoutFileDirectiveKey => "LayoutFile";

        public static string CatalogFileDirectiveKey => "CatalogFile";

        /// <summary>
        /// Each CatalogFile variant is its own key string with a platform decoration after the dot,
        /// so a line keyed CatalogFile.NTamd64 does not match CatalogFileDirectiveKey.
        /// </summary>
        public static string CatalogFileNtDirectiveKey => "CatalogFile.NT";

        public static string CatalogFileNtx86DirectiveKey => "CatalogFile.NTx86";

        public static string CatalogFileNtia64DirectiveKey => "CatalogFile.NTia64";

        public static string CatalogFileNtamd64DirectiveKey => "CatalogFile.NTamd64";

        public static string CatalogFileNtarmDirectiveKey => "CatalogFile.NTarm";

        public static string CatalogFileNtarm64DirectiveKey => "CatalogFile.NTarm64";

        public static string AddComponentDirectiveKey => "AddComponent";

        public static string AddPropertyDirectiveKey => "AddProperty";

        public static string AddServiceDirectiveKey => "AddService";

        public static string DelServiceDirectiveKey => "DelService";

        public static string IncludeDirectiveKey => "Include";

        public static string NeedsDirectiveKey => "Needs";

        public static string AddRegDirectiveKey => "AddReg";

        public static string CopyFilesDirectiveKey => "CopyFiles";
    }
}
