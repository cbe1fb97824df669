namespace talnerex.SPS.Engines.Workers.GDIE
{
    /// <summary>
    /// Represents result of import.
    /// </summary>
    public enum ImportResult
    {
        /// <summary>
        /// No results
        /// </summary>
        Unknown         = 0x0000,

        /// <summary>
        /// Success to import all data.
        /// </summary>
        FullSuccess     = 0x0001,

        /// <summary>
        /// Only part of data are imported.
        /// </summary>
        PartialSuccess  = 0x0002,

        /// <summary>
        /// Error has occurred.
        /// </summary>
        Failure         = 0x0003
    }
}
