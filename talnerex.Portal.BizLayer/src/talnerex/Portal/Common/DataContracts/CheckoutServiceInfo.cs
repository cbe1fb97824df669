/*
 * Holds one checkout line as a data contract whose members all serialize, including nested lines
 * of the same type. AdditionalService and AdditionalCharge are single children and
 * ServiceSetServices is a list, so one line can form a tree. Guids that are never set stay
 * Guid.Empty, and the single nested lines stay null.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// One line of an order checkout (cart, return or repair): the service with amount, price and
    /// payment, its form and target, the booking or cart item it comes from, its catalog currency,
    /// and the services of a service set, the additional service and the additional charge as
    /// lines of their own.
    /// </summary>
    [DataContract]
    public class CheckoutServiceInfo
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid ItemID { get; set; }

        [DataMember]
        public Guid ParentItem { get; set; }

        [DataMember]
        public Guid ShoppingCartItemID { get; set; }

        [DataMember]
        public Guid OrderObjectId { get; set; }

        [DataMember]
        public Guid ServiceID { get; set; }

        [DataMember]
        public string ServiceArticleID { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public string ServiceFullName { get; set; }

        [DataMember]
        public Guid ServiceTypeId { get; set; }

        [DataMember]
        public Guid ServiceElementId { get; set; }

        [DataMember]
        public bool ServiceIsMandatory { get; set; }

        /// <summary>
        /// A plain int with no range check here; a new line starts at 0.
        /// </summary>
        [DataMember]
        public int OrderAmount { get; set; }

        [DataMember]
        public bool AllowIdenticalInstances { get; set; }

        [DataMember]
        public bool CreateMultipleBookings { get; set; }

        [DataMember]
        public bool ShowCheckbox { get; set; }

        [DataMember]
        public bool ShowOrderAmountAsTextbox { get; set; }

        [DataMember]
        public string Payment { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public PaymentCycle PaymentCycle { get; set; }

        [DataMember]
        public ServicePriceType PriceType { get; set; }

        [DataMember]
        public decimal ChargeInSet { get; set; }

        [DataMember]
        public InstallationCharge ChargeType { get; set; }

        [DataMember]
        public bool SkipCharge { get; set; }

        [DataMember]
        public Guid ServiceCatalogId { get; set; }

        [DataMember]
        public string ServiceCatalogCurrencySymbol { get; set; }

        /// <summary>
        /// The main line's catalog currency is kept apart from the additional service's currency
        /// pair below, so each can be shown with its own symbol.
        /// </summary>
        [DataMember]
        public Guid ServiceCatalogCurrencyId { get; set; }

        [DataMember]
        public string AdditionalServiceCatalogCurrencySymbol { get; set; }

        [DataMember]
        public Guid AdditionalServiceCatalogCurrencyId { get; set; }

        [DataMember]
        public Guid ServiceFormObjectID { get; set; }

        [DataMember]
        public Guid ServiceFormTypeID { get; set; }

        [DataMember]
        public ServiceTargetType TargetType { get; set; }

        [DataMember]
        public Guid TechnicalTarget { get; set; }

        [DataMember]
        public Guid TargetServiceId { get; set; }

        [DataMember]
        public string RecipientDisplayName { get; set; }

        [DataMember]
        public BookingApprovalStatus BookingApprovalStatus { get; set; }

        [DataMember]
        public bool HasNotProceededApprovalTasks { get; set; }

        [DataMember]
        public string DeclineReason { get; set; }

        /// <summary>
        /// Null unless assigned; only the list below gets a non-null default, from the constructor.
        /// </summary>
        [DataMember]
        public CheckoutServiceInfo AdditionalService { get; set; }

        [DataMember]
        public CheckoutServiceInfo AdditionalCharge { get; set; }

        /// <summary>
        /// Lines for the services of a set; each child is a full CheckoutServiceInfo with its own
        /// amount, price and payment fields.
        /// </summary>
        [DataMember]
        public List<CheckoutServiceInfo> ServiceSetServices { get; set; }

        /// <summary>
        /// Only objects built in code get the empty list. DataContractSerializer creates instances
        /// without running constructors, so after deserialization the list holds whatever the
        /// incoming data carried, and it is null when the member is absent.
        /// </summary>
        public CheckoutServiceInfo()
        {
            ServiceSetServices = new List<CheckoutServiceInfo>();
        }
    }
}
