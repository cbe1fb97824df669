namespace Valnonex.Contracts.Platform.General
{
    /// <summary>
    /// Result of an operation.
    /// </summary>
    public enum OperationResult
    {
        /// <summary>
        /// Unknown result.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Operation succeeded.
        /// </summary>
        Success = 1,

        /// <summary>
        /// Operation failed.
        /// </summary>
        Failed = 2
    }
}
