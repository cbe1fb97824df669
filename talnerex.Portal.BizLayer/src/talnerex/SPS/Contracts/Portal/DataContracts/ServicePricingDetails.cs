/*
 * Describes one pricing line of an order as a serializable data contract. Nullable IDs and
 * Quantity allow a line with no booking, service, target or form to carry null instead of
 * Guid.Empty or zero. Copy lets code inside this assembly duplicate a line and then adjust the
 * duplicate.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// One line of an order's pricing: a booked service (or its installation service, installation
    /// charge or set charge) with quantity, payment text, price, currency and target.
    /// </summary>
    [DataContract]
    public class ServicePricingDetails
    {
        [DataMember]
        public Guid? BookingID { get; set; }

        [DataMember]
        public bool IsDirectlySelected { get; set; }

        [DataMember]
        public bool IsChildService { get; set; }

        [DataMember]
        public Guid? ServiceID { get; set; }

        [DataMember]
        public string ServiceArticleID { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public int? Quantity { get; set; }

        [DataMember]
        public bool CreateMultipleBooking { get; set; }

        [DataMember]
        public string Payment { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public Guid CurrencyId { get; set; }

        [DataMember]
        public Guid? TargetID { get; set; }

        [DataMember]
        public Guid? TargetServiceID { get; set; }

        [DataMember]
        public string TargetDisplayName { get; set; }

        [DataMember]
        public Guid? CustomFormTypeID { get; set; }

        [DataMember]
        public Guid? CustomFormObjectID { get; set; }

        /// <summary>
        /// MemberwiseClone is enough for a fully independent copy here. Every member is a value
        /// type, a nullable value type or an immutable string, so changing the copy never changes
        /// the original. The method is internal, so callers outside this assembly cannot use it.
        /// </summary>
        internal ServicePricingDetails Copy()
        {
            return (ServicePricingDetails)MemberwiseClone();
        }
    }
}
