namespace Valnonex.ServiceRepository.Contracts.Components.Engine
{
    /// <summary>
    /// Cloud Worker Execution Rings.
    /// </summary>
    public enum CloudWorkerExecutionRing
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named ring.
        /// </summary>
        EarlyAdopters = 1,
        TechnicalPreview = 2,
        Release = 3
    }
}
