/*
 * A serializable record of one order's details, handed from the business layer to the workplace
 * views. It holds no logic: each property is a DataMember, so the DataContractSerializer carries
 * all of them, and whoever fills it decides every value, including the per-user action flags at
 * its end. Several values come in pairs of a raw value and the text to show for it, so a client
 * can render them without mapping codes itself.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// An order as the workplace shows it: number, type, state, requestor and recipient, cost center,
    /// delivery address, the bookings with their costs, the approvals, the progress chain and the
    /// actions the current user may take.
    /// </summary>
    [DataContract]
    public class OrderDetailsInfo
    {
        /// <summary>
        /// The order's ID, kept apart from OrderObjectId below; OrderRequestInfo and
        /// RecalculateOrderInfo name an order by its object ID.
        /// </summary>
        [DataMember]
        public Guid OrderId { get; set; }

        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public string TicketNumber { get; set; }

        /// <summary>
        /// The stored order type as a plain int; the text to show for it travels beside it in
        /// OrderTypeDisplayString.
        /// </summary>
        [DataMember]
        public int OrderType { get; set; }

        [DataMember]
        public string OrderTypeDisplayString { get; set; }

        /// <summary>
        /// Nullable, so an order without a creation or decision date serializes as null rather than
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? CreatedDate { get; set; }

        [DataMember]
        public DateTime? DecidedDate { get; set; }

        /// <summary>
        /// The raw state as an int; its label, color and icon come with it in the next three
        /// properties.
        /// </summary>
        [DataMember]
        public int State { get; set; }

        [DataMember]
        public string StateDisplayString { get; set; }

        [DataMember]
        public string StateColor { get; set; }

        [DataMember]
        public string StateIcon { get; set; }

        [DataMember]
        public Guid RequestorID { get; set; }

        [DataMember]
        public string RequesterName { get; set; }

        [DataMember]
        public Guid RecipientID { get; set; }

        [DataMember]
        public string RecipientName { get; set; }

        [DataMember]
        public Guid CostCenterID { get; set; }

        [DataMember]
        public string CostCenterName { get; set; }

        [DataMember]
        public Guid DeliveryUserID { get; set; }

        /// <summary>
        /// Chooses which delivery fields apply: the location ID, or the street, ZIP, city and
        /// country fields that follow.
        /// </summary>
        [DataMember]
        public bool IsDeliveryToAddress { get; set; }

        [DataMember]
        public Guid DeliveryLocationID { get; set; }

        [DataMember]
        public string DeliveryStreet { get; set; }

        [DataMember]
        public string DeliveryZIP { get; set; }

        [DataMember]
        public string DeliveryCity { get; set; }

        /// <summary>
        /// The country as an int code, with DeliveryCountryName holding the name to show.
        /// </summary>
        [DataMember]
        public int DeliveryCountry { get; set; }

        [DataMember]
        public string DeliveryCountryName { get; set; }

        [DataMember]
        public Guid OrderFormID { get; set; }

        [DataMember]
        public string Reason { get; set; }

        [DataMember]
        public string DeclineReason { get; set; }

        /// <summary>
        /// The arrays are plain serialized members with no null guard, so a reader must check each
        /// for null before use.
        /// </summary>
        [DataMember]
        public ProgressChainItem[] ProgressChain { get; set; }

        [DataMember]
        public ServiceBookingInfo[] Bookings { get; set; }

        /// <summary>
        /// Costs uses the service catalog's own OrderCostsInfo type, named in full because that
        /// namespace is not imported here.
        /// </summary>
        [DataMember]
        public Valnonex.ServiceCatalog.Contracts.DataContracts.OrderCostsInfo Costs { get; set; }

        [DataMember]
        public ApprovalInfo[] Approvals { get; set; }

        [DataMember]
        public Guid ApprovalTaskObjId { get; set; }

        /// <summary>
        /// These flags state what the current user may do with the order; they are set by the code
        /// that builds this object, not worked out here.
        /// </summary>
        [DataMember]
        public bool DecideAllowed { get; set; }

        [DataMember]
        public bool AcceptAllowed { get; set; }

        [DataMember]
        public bool WithdrowAllowed { get; set; }

        [DataMember]
        public bool ReorderAllowed { get; set; }

        [DataMember]
        public bool RemindAllowed { get; set; }
    }
}
