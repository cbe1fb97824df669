namespace talnerex.LicenseManager.BizLogic.Components.License.Assignment
{
    /// <summary>
    /// This selects which kind of assignment is created for a demand.
    /// </summary>
    public enum CreatedAssignmentType
    {
        /// <summary>
        /// For demand without CL assignment (SW+Version is empty)
        /// </summary>
        Non,

        /// <summary>
        /// For demand in state ProcessingAlternativeLicenses
        /// </summary>
        AlternativeLicense,

        /// <summary>
        /// For demands that should be decompensated agains exclusive usages (e.g. EXCLUSIVE or OEM)
        /// </summary>
        ExclusiveUsages,

        /// <summary>
        /// For all SPS users and for the demands that should bedecompensated agains non-exclusive usages (e.g. non-EXCLUSIVE or non-OEM)
        /// </summary>
        NonExclusive
    }
}
