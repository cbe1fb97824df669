/*
 * Carries a query for the bookings of one order, identified by OrderObjectId, with costs in
 * CostsCurrencyCode. It also holds a filter and sort given as strings, paging through PageSize and
 * PageIndex, and flags that choose what to load or leave out. Every property is a data member sent
 * under its own name.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Asks for the bookings of an order, with costs in the given currency.
    /// </summary>
    [DataContract]
    public class BookingsRequestInfo
    {
        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public string CostsCurrencyCode { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string WhereExpression { get; set; }

        [DataMember]
        public string OrderBy { get; set; }

        [DataMember]
        public bool ConsiderOnlyCurrentUserApprovals { get; set; }

        [DataMember]
        public bool LoadChildren { get; set; }

        [DataMember]
        public bool ExcludeAdditionalServices { get; set; }

        [DataMember]
        public bool ForUninstallation { get; set; }

        [DataMember]
        public bool UseCatalogFromBookingOrRecipient { get; set; }

        /// <summary>
        /// Left unset, PageSize and PageIndex are sent as 0, and every unset flag is sent as false.
        /// </summary>
        [DataMember]
        public int PageSize { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        /// <summary>
        /// The member name IncludeHidded is part of the contract as spelled, so renaming the
        /// property renames the serialized member.
        /// </summary>
        [DataMember]
        public bool IncludeHidded { get; set; }

        [DataMember]
        public bool LoadDeclineReasons { get; set; }

        [DataMember]
        public bool LoadDecidePermissions { get; set; }

        [DataMember]
        public bool LoadApprovals { get; set; }

        [DataMember]
        public bool LoadSoftwareUsage { get; set; }

        [DataMember]
        public bool CatalogRequest { get; set; }

        [DataMember]
        public bool MinimalResultSet { get; set; }

        [DataMember]
        public bool OnlyServicesRelatedToDecider { get; set; }
    }
}
