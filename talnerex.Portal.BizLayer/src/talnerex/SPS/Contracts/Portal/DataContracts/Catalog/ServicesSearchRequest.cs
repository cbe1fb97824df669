using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts.Catalog
{
    /// <summary>
    /// Search for services the users (none: the current user) may order: in one catalog
    /// (Guid.Empty: all allowed ones) and category, by search text and an extra ASQL condition,
    /// one page (PageSize 0: all) in the given order.
    /// </summary>
    [DataContract]
    public class ServicesSearchRequest
    {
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

        [DataMember]
        public int CatalogSelectionMode { get; set; }

        [DataMember]
        public bool IgnoreRestrictions { get; set; }

        [DataMember]
        public Guid CategoryId { get; set; }

        [DataMember]
        public string SearchCriteria { get; set; }

        [DataMember]
        public string WhereExpression { get; set; }

        [DataMember]
        public string OrderBy { get; set; }

        [DataMember]
        public bool SortByRelevance { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int PageSize { get; set; }
    }
}
