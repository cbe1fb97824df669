using System;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Fixed identifiers of the global records; the location id is the one TimeZoneHelper reads the
    /// global time zone from.
    /// </summary>
    public static class WellKnownIds
    {
        #region Public read-only identifiers

        /// <summary>
        /// This Guid is used for the well known GobalLocation object.
        /// </summary>
        public static Guid GlobalLocationId = new Guid("CF060D4D-5C47-462F-B5D1-7DF6C865FD91");

        /// <summary>
        /// This Guid is used for the well known GobalOrgUnit object.
        /// </summary>
        public static Guid GlobalOrgUnitId = new Guid("4df735f2-b4bc-4ce8-92ee-60f40fcf5653");

        /// <summary>
        /// This Guid is used for the well known GlobalCostCenter object.
        /// </summary>
        public static Guid GlobalCostCenterId = new Guid("816361E3-13E6-4B44-96A9-FB44C63A8E36");

        #endregion
    }
}
