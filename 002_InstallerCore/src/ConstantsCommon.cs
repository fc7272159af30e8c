namespace Installer.Core
{
    /// <summary>
    /// Texts shared by messages and attributes across the core.
    /// </summary>
    public static class ConstantsCommon
    {
        /// <summary>
        /// Written in place of a value that is null.
        /// </summary>
        public const string NullString = "NULL";

        /// <summary>
        /// Justification for a type that is named like its namespace.
        /// </summary>
        public const string NamespaceTheSame = "The type is named like its namespace on purpose.";
    }
}
