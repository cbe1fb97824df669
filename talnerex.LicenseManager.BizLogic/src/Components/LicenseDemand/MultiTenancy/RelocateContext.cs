namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.MultiTenancy
{
    /// <summary>
    /// This tells relocation whether to move the demand's target or its installation.
    /// </summary>
    internal enum RelocateContext
    {
        /// <summary>
        ///   Relocate demand's target
        /// </summary>
        Target,
        /// <summary>
        ///   Relocate demand's related installation of object in license FG
        /// </summary>
        Installation,
    }
}
