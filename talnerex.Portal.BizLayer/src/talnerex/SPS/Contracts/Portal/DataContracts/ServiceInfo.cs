/*
 * Holds a catalog service as a serializable data contract that also serves three service
 * interfaces. Each [DataMember] auto-property travels over the wire, while IsCombinedService and
 * InstallationChargeType are not serialized and are worked out on each side from
 * CombinedServiceType and ChargeType. The explicit IServicePriceData members map the interface's
 * additional services onto the InstallationService, UnInstallationService and RepairService
 * objects. The Guid properties of the same names are separate values that this class never syncs
 * with those objects. Initialize and InitializeWithoutPrices both go through CopyFrom, which
 * copies public properties by reflection and can leave the target's price data untouched.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service of the catalog as the portal orders it: identity, type, target, form, delivery
    /// time, the price taken from the catalog and the additional (un)installation and repair
    /// services with their charges.
    /// </summary>
    [DataContract]
    public class ServiceInfo : IServicePriceData, IServiceRateData, IServiceCommon
    {
        /// <summary>
        /// GetId returns this value, not ObjectID.
        /// </summary>
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public Guid ObjectID { get; set; }

        [DataMember]
        public string ServiceID { get; set; }

        [DataMember]
        public string ServiceName { get; set; }

        [DataMember]
        public string ServicePortalName { get; set; }

        [DataMember]
        public string ImagePath { get; set; }

        [DataMember]
        public string IconPath { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DescriptionHTML { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public Guid TypeID { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public int ServiceType { get; set; }

        [DataMember]
        public string ServiceTypeDisplayString { get; set; }

        [DataMember]
        public CombinedServiceType CombinedServiceType { get; set; }

        [DataMember]
        public Guid TopCombinedServiceId { get; set; }

        [DataMember]
        public ServiceTargetType TargetType { get; set; }

        [DataMember]
        public string TargetTypeName { get; set; }

        [DataMember]
        public bool ConsiderTarget { get; set; }

        [DataMember]
        public bool AllowIdenticalInstances { get; set; }

        [DataMember]
        public bool CreateMultipleBookings { get; set; }

        [DataMember]
        public bool OneFromOptionalRequired { get; set; }

        [DataMember]
        public bool DeclineBookingIfChildBookingsDeclined { get; set; }

        [DataMember]
        public Guid CustomFormTypeID { get; set; }

        [DataMember]
        public string CustomFormTypeName { get; set; }

        [DataMember]
        public bool CustomFormIsAllowed { get; set; }

        [DataMember]
        public bool SSPFormIsOptional { get; set; }

        [DataMember]
        public ServiceFormMode ServiceFormMode { get; set; }

        [DataMember]
        public Guid SoftwareId { get; set; }

        [DataMember]
        public Guid SkuId { get; set; }

        [DataMember]
        public Guid InstanceTypeId { get; set; }

        [DataMember]
        public Guid ProvisioningProcessID { get; set; }

        [DataMember]
        public string PrerequisitesAsql { get; set; }

        [DataMember]
        public int MinDeliveryTime { get; set; }

        [DataMember]
        public SLATimeUnit? MinDeliveryTimeUnit { get; set; }

        [DataMember]
        public int MaxDeliveryTime { get; set; }

        [DataMember]
        public SLATimeUnit? MaxDeliveryTimeUnit { get; set; }

        [DataMember]
        public int UninstallationMode { get; set; }

        [DataMember]
        public bool HasRequiredServices { get; set; }

        [DataMember]
        public bool HasExcludingServices { get; set; }

        [DataMember]
        public bool Featured { get; set; }

        [DataMember]
        public CatalogInfo Catalog { get; set; }

        [DataMember]
        public bool PricesHidden { get; set; }

        [DataMember]
        public bool PriceAdjusted { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public string PriceCC { get; set; }

        [DataMember]
        public ServicePriceType PriceType { get; set; }

        [DataMember]
        public decimal ChargeInSet { get; set; }

        [DataMember]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember]
        public string PaymentMethodDisplayString { get; set; }

        [DataMember]
        public PaymentCycle PaymentCycle { get; set; }

        [DataMember]
        public string PaymentCycleDisplayString { get; set; }

        [DataMember]
        public InstallationCharge ChargeType { get; set; }

        [DataMember]
        public string InstallationChargeTypeDisplayString { get; set; }

        [DataMember]
        public InstallationCharge UninstallationChargeType { get; set; }

        [DataMember]
        public string UninstallationChargeTypeDisplayString { get; set; }

        [DataMember]
        public InstallationCharge RepairChargeType { get; set; }

        [DataMember]
        public string RepairChargeTypeDisplayString { get; set; }

        [DataMember]
        public decimal AdditionalInstallationCharge { get; set; }

        [DataMember]
        public decimal AdditionalUninstallationCharge { get; set; }

        [DataMember]
        public decimal AdditionalRepairCharge { get; set; }

        [DataMember]
        public decimal AdditionalServiceAmount { get; set; }

        /// <summary>
        /// These Guids are independent of the ServiceInfoDetail objects below. Setting one never
        /// changes the other, so code that fills one form must fill the other itself if both are
        /// read.
        /// </summary>
        [DataMember]
        public Guid AdditionalInstallationService { get; set; }

        [DataMember]
        public Guid AdditionalUninstallationService { get; set; }

        [DataMember]
        public Guid AdditionalRepairService { get; set; }

        [DataMember]
        public int AmountInstallation { get; set; }

        [DataMember]
        public int AmountUnInstallation { get; set; }

        [DataMember]
        public int AmountRepair { get; set; }

        [DataMember]
        public bool AdjustmentBookingIgnoreInstallCharge { get; set; }

        [DataMember]
        public bool AdjustmentBookingIgnoreUninstallCharge { get; set; }

        /// <summary>
        /// This is what IServicePriceData.AdditionalInstallationService reads and writes. Assigning
        /// through the interface stores null unless the value is a ServiceInfoDetail.
        /// </summary>
        [DataMember]
        public ServiceInfoDetail InstallationService { get; set; }

        [DataMember]
        public ServiceInfoDetail UnInstallationService { get; set; }

        [DataMember]
        public ServiceInfoDetail RepairService { get; set; }

        [DataMember]
        public ServiceInfo[] RequiredServices { get; set; }

        [DataMember]
        public ServiceData[] ExclusiveServices { get; set; }

        [DataMember]
        public int RequiredServicesCount { get; set; }

        [DataMember]
        public bool IsMandatory { get; set; }

        [DataMember]
        public decimal AverageRate { get; set; }

        [DataMember]
        public int RatingsCount { get; set; }

        [DataMember]
        public int ExcludingServicesCount { get; set; }

        [DataMember]
        public bool RequireAdditionalInfoForOrdering { get; set; }

        [DataMember]
        public bool RequireConfiguration { get; set; }

        /// <summary>
        /// This has no setter and no [DataMember], so CopyFrom skips it and a receiver recomputes
        /// it from CombinedServiceType. For example, any value other than
        /// CombinedServiceType.Service gives true.
        /// </summary>
        public bool IsCombinedService
        {
            get { return CombinedServiceType != CombinedServiceType.Service; }
        }

        /// <summary>
        /// The installation charge type under its price-data name.
        /// </summary>
        public InstallationCharge InstallationChargeType
        {
            // This shares ChargeType's storage. CopyFrom writes both properties from the same
            // source, so the result does not depend on which is copied first.
            get { return ChargeType; }
            set { ChargeType = value; }
        }

        /// <summary>
        /// An explicit implementation is needed because the class already has a public Guid
        /// property with this name, and a class cannot declare two members of one name. Being
        /// non-public, these three are not enumerated by CopyFrom.
        /// </summary>
        IServicePriceData IServicePriceData.AdditionalInstallationService
        {
            get { return InstallationService; }
            // The "as" cast turns any other IServicePriceData implementation into null instead of
            // throwing.
            set { InstallationService = value as ServiceInfoDetail; }
        }

        IServicePriceData IServicePriceData.AdditionalUninstallationService
        {
            get { return UnInstallationService; }
            set { UnInstallationService = value as ServiceInfoDetail; }
        }

        IServicePriceData IServicePriceData.AdditionalRepairService
        {
            get { return RepairService; }
            set { RepairService = value as ServiceInfoDetail; }
        }

        public Guid GetId()
        {
            return ID;
        }

        /// <summary>
        /// Takes over every value of the given service (a derived object gives only the values
        /// a ServiceInfo holds).
        /// </summary>
        public void Initialize(ServiceInfo source)
        {
            CopyFrom(source, false);
        }

        /// <summary>
        /// Like Initialize, but the price data (the IServicePriceData values: catalog, price,
        /// payment, charges and additional services) stay as they are.
        /// </summary>
        public void InitializeWithoutPrices(ServiceInfo source)
        {
            CopyFrom(source, true);
        }

        private void CopyFrom(ServiceInfo source, bool skipPrices)
        {
            // A null source leaves every property of this object unchanged and raises no error.
            if (source == null)
            {
                return;
            }
            // Because the type is fixed to ServiceInfo and DeclaredOnly is set, properties
            // declared in a subclass such as ServiceInfoDetail are neither read from the source
            // nor written to this object. Inherited object members are excluded as well.
            foreach (PropertyInfo property in typeof(ServiceInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // The match is by name only. Any ServiceInfo property whose name is declared on
                // either interface type is kept as it is. For example, the public Guid
                // AdditionalInstallationService is skipped because IServicePriceData declares a
                // property of that name, even though its type differs.
                if (skipPrices && (typeof(IServicePriceData).GetProperty(property.Name) != null || typeof(IServiceCostInfo).GetProperty(property.Name) != null))
                {
                    continue;
                }
                // This excludes read-only properties such as IsCombinedService and any indexer,
                // for which GetValue without arguments would throw.
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    // The copy is shallow. Arrays such as RequiredServices and objects such as
                    // Catalog or InstallationService end up shared between source and target, so
                    // changing their contents through one affects the other.
                    property.SetValue(this, property.GetValue(source, null), null);
                }
            }
        }
    }
}
