namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Install operation result type.
    /// </summary>
    public enum OperationResult
    {
        /// <summary>
        /// :Operation successfully completed!
        /// </summary>
        Success,

        /// <summary>
        /// :Operation ended up, but as a failure.
        /// </summary>
        FailureButContinue,

        /// <summary>
        /// :Operation ended up, but its serious failure.
        /// </summary>
        FatalFailure,
    }
}
