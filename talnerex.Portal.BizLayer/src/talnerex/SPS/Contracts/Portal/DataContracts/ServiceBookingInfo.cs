/*
 * A serializable record of one booking and everything a workplace view shows about it. Most
 * members are DataMembers. Parent is the exception: it is marked IgnoreDataMember, so it is not
 * serialized and is null after deserialization until ServiceBookingInfoCollection sets it again
 * from ParentBookingId. Serializing it would create a cycle with ChildServices, since a child
 * points to its parent and the parent lists the child. The explicit IServiceBookingCostInfo
 * members expose Parent and ChildServices through the interface type, so cost code can walk the
 * booking tree without knowing this class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// One booking of a portal order: the booked service, its recipient, target, instance, cost
    /// center, price, approval/provisioning state, the actions the current user may take and the
    /// child bookings of a combined service.
    /// </summary>
    [DataContract]
    public class ServiceBookingInfo : IServiceBookingCostInfo
    {
        [DataMember]
        public string ServiceName { get; set; }

        /// <summary>
        /// The key that ServiceBookingInfoCollection indexes bookings by; a child's ParentBookingId
        /// must equal its parent's FragmentID.
        /// </summary>
        [DataMember]
        public Guid FragmentID { get; set; }

        /// <summary>
        /// The ID that ServiceBookingInfoCollection joins with "/" to build a booking's hierarchy
        /// path.
        /// </summary>
        [DataMember]
        public Guid ObjectID { get; set; }

        /// <summary>
        /// The booking number as text, apart from the Guid IDs above.
        /// </summary>
        [DataMember]
        public string BookingID { get; set; }

        [DataMember]
        public Guid ServiceID { get; set; }

        [DataMember]
        public string ServiceIDString { get; set; }

        [DataMember]
        public ServiceInfo Service { get; set; }

        [DataMember]
        public string ServiceImagePath { get; set; }

        [DataMember]
        public int ServiceState { get; set; }

        [DataMember]
        public Guid ServiceElementID { get; set; }

        [DataMember]
        public int OrderType { get; set; }

        [DataMember]
        public Guid OrderID { get; set; }

        [DataMember]
        public Guid OrderObjectId { get; set; }

        /// <summary>
        /// Typed as the OrderState enum, whereas OrderDetailsInfo.State carries the same kind of
        /// value as an int.
        /// </summary>
        [DataMember]
        public OrderState OrderState { get; set; }

        [DataMember]
        public string OrderTicketNumber { get; set; }

        [DataMember]
        public string OrderRequestorName { get; set; }

        [DataMember]
        public int OrderAmount { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public Guid Recipient { get; set; }

        [DataMember]
        public string RecipientName { get; set; }

        [DataMember]
        public Guid CostCenter { get; set; }

        [DataMember]
        public string CostCenterName { get; set; }

        [DataMember]
        public CatalogInfo Catalog { get; set; }

        /// <summary>
        /// Price and Surcharge are separate amounts; CurrencyCode and CurrencySymbol say which
        /// currency both are in.
        /// </summary>
        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public decimal Surcharge { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public string CurrencySymbol { get; set; }

        [DataMember]
        public ServicePriceType PriceType { get; set; }

        [DataMember]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember]
        public string PaymentMethodDisplayString { get; set; }

        [DataMember]
        public PaymentCycle PaymentCycle { get; set; }

        [DataMember]
        public string PaymentCycleDisplayString { get; set; }

        [DataMember]
        public string PaymentString { get; set; }

        [DataMember]
        public InstallationCharge ChargeType { get; set; }

        [DataMember]
        public bool AdditionalInstallationService { get; set; }

        [DataMember]
        public decimal AdditionalInstallationCharge { get; set; }

        [DataMember]
        public decimal TotalRecurringCostsInOneYear { get; set; }

        [DataMember]
        public decimal TotalUninstallationCharge { get; set; }

        /// <summary>
        /// The booking's three statuses are separate enums; SelfServicePortalApprovalStatus,
        /// SelfServicePortalProvisioningStatus and ProvisioningStatus give query names to some of
        /// these values.
        /// </summary>
        [DataMember]
        public BookingApprovalStatus ApprovalStatus { get; set; }

        [DataMember]
        public BookingProvisioningStatus ProvisioningStatus { get; set; }

        [DataMember]
        public BookingAcceptanceStatus AcceptanceStatus { get; set; }

        [DataMember]
        public string DeclineReason { get; set; }

        [DataMember]
        public ApprovalInfo[] Approvals { get; set; }

        /// <summary>
        /// Nullable, unlike ProvisionedDate and CreatedDate, which stay DateTime.MinValue when
        /// never set.
        /// </summary>
        [DataMember]
        public DateTime? DecidedDate { get; set; }

        [DataMember]
        public DateTime ProvisionedDate { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public bool Uninstalled { get; set; }

        [DataMember]
        public bool Archived { get; set; }

        [DataMember]
        public bool IsHidden { get; set; }

        [DataMember]
        public bool IsCombinedServiceChild { get; set; }

        [DataMember]
        public bool HasNotProceededApprovalTasks { get; set; }

        [DataMember]
        public bool AllowedForDecision { get; set; }

        [DataMember]
        public bool RepairWithoutApproval { get; set; }

        [DataMember]
        public bool UninstallWithoutApproval { get; set; }

        /// <summary>
        /// These four permissions are ints, while the Allowed flags below are bools.
        /// </summary>
        [DataMember]
        public int IsRebookAllowed { get; set; }

        [DataMember]
        public int IsRepairAllowed { get; set; }

        [DataMember]
        public int IsReturnAllowed { get; set; }

        [DataMember]
        public int IsRateAllowed { get; set; }

        [DataMember]
        public bool AcceptAllowed { get; set; }

        [DataMember]
        public bool DecideAllowed { get; set; }

        [DataMember]
        public bool RemindAllowed { get; set; }

        [DataMember]
        public bool ReportIncidentAllowed { get; set; }

        [DataMember]
        public bool ReportTicketAllowed { get; set; }

        [DataMember]
        public Guid CustomFormID { get; set; }

        [DataMember]
        public Guid CustomFormObjectId { get; set; }

        [DataMember]
        public Guid CustomFormTypeId { get; set; }

        [DataMember]
        public string CustomFormTypeName { get; set; }

        [DataMember]
        public Guid TargetID { get; set; }

        [DataMember]
        public Guid TargetTypeId { get; set; }

        [DataMember]
        public Guid TargetObjectId { get; set; }

        [DataMember]
        public Guid TargetAssetId { get; set; }

        [DataMember]
        public Guid TargetComputerId { get; set; }

        [DataMember]
        public string TargetComputerName { get; set; }

        [DataMember]
        public string TargetAccountName { get; set; }

        [DataMember]
        public Guid TargetServiceId { get; set; }

        [DataMember]
        public string TargetServiceName { get; set; }

        [DataMember]
        public Guid InstanceID { get; set; }

        [DataMember]
        public Guid InstanceTypeId { get; set; }

        [DataMember]
        public Guid InstanceAssetId { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public DateTime InstanceComputerLogonDate { get; set; }

        [DataMember]
        public Guid SoftwareId { get; set; }

        [DataMember]
        public string SoftwareLastUsage { get; set; }

        [DataMember]
        public string SoftwareEffectiveUsage { get; set; }

        [DataMember]
        public string SoftwareOverallUsage { get; set; }

        /// <summary>
        /// A nested booking of the same type, serialized with this one; a null value serializes as
        /// null.
        /// </summary>
        [DataMember]
        public ServiceBookingInfo InstallationBooking { get; set; }

        [DataMember]
        public Guid InstallationBookingRecipient { get; set; }

        [DataMember]
        public Guid InstallationBookingCostCenter { get; set; }

        [DataMember]
        public Guid InstallationServiceTargetID { get; set; }

        [DataMember]
        public Guid InstallationServiceCustomFormID { get; set; }

        [DataMember]
        public ServiceBookingInfo AdjustmentBooking { get; set; }

        /// <summary>
        /// Guid.Empty, a value equal to FragmentID, or a fragment that is not in the list leaves
        /// this booking as a root in ServiceBookingInfoCollection.
        /// </summary>
        [DataMember]
        public Guid ParentBookingId { get; set; }

        /// <summary>
        /// Not serialized, so that the Parent/ChildServices cycle does not reach the serializer;
        /// ServiceBookingInfoCollection sets it again.
        /// </summary>
        [IgnoreDataMember]
        public ServiceBookingInfo Parent { get; set; }

        /// <summary>
        /// The children of a combined service, serialized in full inside the parent.
        /// </summary>
        [DataMember]
        public ServiceBookingInfo[] ChildServices { get; set; }

        /// <summary>
        /// The interface's Parent is read-only and returns the class's Parent, which is null for a
        /// root or before the collection links the bookings.
        /// </summary>
        IServiceBookingCostInfo IServiceBookingCostInfo.Parent
        {
            get { return Parent; }
        }

        IEnumerable<IServiceBookingCostInfo> IServiceBookingCostInfo.ChildServices
        {
            // The array is handed over as IEnumerable<IServiceBookingCostInfo> through IEnumerable
            // covariance, without copying; a null array comes back as null.
            get { return ChildServices; }
        }
    }
}
