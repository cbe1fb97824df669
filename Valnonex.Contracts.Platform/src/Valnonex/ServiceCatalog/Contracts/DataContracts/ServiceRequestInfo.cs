using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Request for the details of one service (by ID or object ID) as seen by the given users in
    /// the given catalog (Guid.Empty: every catalog the users may order from), and which related
    /// data to load with it.
    /// </summary>
    [DataContract]
    public class ServiceRequestInfo
    {
        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public Guid ServiceObjectId { get; set; }

        [DataMember]
        public Guid[] UserIDs { get; set; }

        /// <summary>
        /// Single-user form of UserIDs, which the portal pages set.
        /// </summary>
        [IgnoreDataMember]
        public Guid UserId
        {
            get { return UserIDs != null && UserIDs.Length > 0 ? UserIDs[0] : Guid.Empty; }
            set { UserIDs = new[] { value }; }
        }

        [DataMember]
        public Guid CatalogId { get; set; }

        /// <summary>
        /// Null: the configured portfolio selection mode.
        /// </summary>
        [DataMember]
        public int? CatalogSelectionMode { get; set; }

        [DataMember]
        public bool IgnoreCatalogRestricitions { get; set; }

        [DataMember]
        public bool IgnoreServiceState { get; set; }

        [DataMember]
        public bool IncludeHidden { get; set; }

        [DataMember]
        public bool LoadAvailableUnits { get; set; }

        [DataMember]
        public bool LoadRelatedServicesAndBookings { get; set; }

        [DataMember]
        public bool SkipLoadingRates { get; set; }

        [DataMember]
        public bool SkipLoadingExclusiveServices { get; set; }

        [DataMember]
        public bool SkipLoadingRequiredServices { get; set; }

        [DataMember]
        public bool SkipLoadingRelatedRequiredServices { get; set; }

        /// <summary>
        /// Set by the console (not the portal), which also lists the required services the
        /// recipient has already ordered.
        /// </summary>
        [DataMember]
        public bool CalledFromConsole { get; set; }
    }
}
