/*
 * A serializable record of a catalog service, used by lists and previews and through the price,
 * rating and common-service interfaces it implements. Its only logic lies in the explicit
 * IServicePriceData members and in SetPaymentLabel. The installation add-on is mapped to a
 * serialized ServiceData property, while the uninstallation and repair add-ons are kept in private
 * fields that the serializer does not write. SetPaymentLabel reads PriceCC and the costs it is
 * given, and writes PaymentLabel, so PriceCC should be set before it is called.
 */
using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service as catalog lists and previews show it (name, number, type, target, form, delivery
    /// time, ratings and the price in the user's catalog).
    /// </summary>
    [DataContract]
    public class ServiceData : IServicePriceData, IServiceRateData, IServiceCommon
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid ObjectId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ServiceNumber { get; set; }

        [DataMember]
        public string IconPath { get; set; }

        [DataMember]
        public string ImagePath { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DescriptionHTML { get; set; }

        [DataMember]
        public string Tags { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public Guid TypeId { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public int ServiceType { get; set; }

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
        public bool HasRequiredServices { get; set; }

        [DataMember]
        public int RequiredServicesCount { get; set; }

        /// <summary>
        /// The prerequisites as ASQL text, carried as it is.
        /// </summary>
        [DataMember]
        public string PrerequisitesAsql { get; set; }

        [DataMember]
        public Guid CustomFormTypeID { get; set; }

        [DataMember]
        public string CustomFormTypeName { get; set; }

        [DataMember]
        public bool CustomFormIsAllowed { get; set; }

        [DataMember]
        public ServiceFormMode ServiceFormMode { get; set; }

        [DataMember]
        public Guid ProvisioningFormTypeId { get; set; }

        [DataMember]
        public Guid ProvisioningProcessId { get; set; }

        [DataMember]
        public Guid InstanceTypeId { get; set; }

        /// <summary>
        /// The delivery times and their units are nullable, so a service without one serializes as
        /// null rather than zero.
        /// </summary>
        [DataMember]
        public int? MinDeliveryTime { get; set; }

        [DataMember]
        public SLATimeUnit? MinDeliveryTimeUnit { get; set; }

        [DataMember]
        public int? MaxDeliveryTime { get; set; }

        [DataMember]
        public SLATimeUnit? MaxDeliveryTimeUnit { get; set; }

        [DataMember]
        public int AllowedCatalogsNumber { get; set; }

        [DataMember]
        public int ServicesWithPriceCount { get; set; }

        [DataMember]
        public string PaymentLabel { get; set; }

        [DataMember]
        public bool HasExcludingServices { get; set; }

        [DataMember]
        public int ExcludingServicesCount { get; set; }

        [DataMember]
        public bool RequireAdditionalInfoForOrdering { get; set; }

        [DataMember]
        public bool RequireConfiguration { get; set; }

        /// <summary>
        /// AverageRate and RatingsCount fulfil IServiceRateData.
        /// </summary>
        [DataMember]
        public decimal AverageRate { get; set; }

        [DataMember]
        public int RatingsCount { get; set; }

        [DataMember]
        public CatalogInfo Catalog { get; set; }

        [DataMember]
        public bool PricesHidden { get; set; }

        [DataMember]
        public bool PriceAdjusted { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        /// <summary>
        /// The currency text that SetPaymentLabel appends after each amount.
        /// </summary>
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

        /// <summary>
        /// Four separate InstallationCharge values: the general one and one each for installation,
        /// uninstallation and repair.
        /// </summary>
        [DataMember]
        public InstallationCharge InstallationCharge { get; set; }

        [DataMember]
        public InstallationCharge InstallationChargeType { get; set; }

        [DataMember]
        public InstallationCharge UninstallationChargeType { get; set; }

        [DataMember]
        public InstallationCharge RepairChargeType { get; set; }

        [DataMember]
        public int AmountInstallation { get; set; }

        [DataMember]
        public decimal AdditionalInstallationCharge { get; set; }

        [DataMember]
        public decimal AdditionalUninstallationCharge { get; set; }

        [DataMember]
        public decimal AdditionalRepairCharge { get; set; }

        /// <summary>
        /// Serialized, unlike the uninstallation and repair add-ons below, so it is the only add-on
        /// that survives a round trip.
        /// </summary>
        [DataMember]
        public ServiceData AdditionalInstallationService { get; set; }

        /// <summary>
        /// Plain private fields without DataMember: their values are lost when the object is
        /// serialized and read back.
        /// </summary>
        private IServicePriceData _additionalUninstallationService;

        private IServicePriceData _additionalRepairService;

        IServicePriceData IServicePriceData.AdditionalInstallationService
        {
            get { return AdditionalInstallationService; }
            // The as cast turns any IServicePriceData that is not a ServiceData into null, so such
            // a value is dropped rather than stored.
            set { AdditionalInstallationService = value as ServiceData; }
        }

        IServicePriceData IServicePriceData.AdditionalUninstallationService
        {
            get { return _additionalUninstallationService; }
            set { _additionalUninstallationService = value; }
        }

        IServicePriceData IServicePriceData.AdditionalRepairService
        {
            get { return _additionalRepairService; }
            set { _additionalRepairService = value; }
        }

        /// <summary>
        /// Returns Id, not ObjectId.
        /// </summary>
        public Guid GetId()
        {
            return Id;
        }

        /// <summary>
        /// Sets the payment label of a combined service from its costs: one "label: amount" part
        /// for each cost that is not zero, in the order recurring, one-time, installation.
        /// </summary>
        public void SetPaymentLabel(string recurringCostsLabel, string oneTimeCostsLabel, string installationCostsLabel,
            decimal recurringCosts, decimal oneTimeCosts, decimal installationCosts)
        {
            // List is named in full because System.Collections.Generic is not imported in this
            // file.
            var parts = new System.Collections.Generic.List<string>();
            // Each cost is compared with zero, not checked for being positive, so a negative
            // amount still gets a part.
            if (recurringCosts != decimal.Zero)
            {
                // Interpolation formats with the current culture, two decimals. Example:
                // "Monthly", 12.5 and PriceCC "EUR" give "Monthly: 12.50 EUR". TrimEnd drops the
                // trailing space when PriceCC is null or empty.
                parts.Add($"{recurringCostsLabel}: {recurringCosts:0.00} {PriceCC}".TrimEnd());
            }
            if (oneTimeCosts != decimal.Zero)
            {
                parts.Add($"{oneTimeCostsLabel}: {oneTimeCosts:0.00} {PriceCC}".TrimEnd());
            }
            if (installationCosts != decimal.Zero)
            {
                parts.Add($"{installationCostsLabel}: {installationCosts:0.00} {PriceCC}".TrimEnd());
            }
            // With all three costs zero, the label becomes an empty string. Example: 12.5
            // recurring and 30 installation give "Monthly: 12.50 EUR, Setup: 30.00 EUR".
            PaymentLabel = string.Join(", ", parts);
        }
    }
}
