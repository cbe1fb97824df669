namespace Valnonex.Contracts.Platform.Connector
{
    /// <summary>
    /// Generic connector states.
    /// </summary>
    public enum GenericConnectorStates
    {
        /// <summary>
        /// Active.
        /// </summary>
        Active = 10,

        /// <summary>
        /// Inactive.
        /// </summary>
        Inactive = 20,

        /// <summary>
        /// NotLicensed.
        /// </summary>
        NotLicensed = 2090
    }
}
