using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// A service item of a catalog as the catalog dialogs hand it to ICatalogService.CreateCatalogItems:
    /// Level 1 items are services (grouped under GroupId), level 2 items their group elements;
    /// the prices are written only with CustomPrice, each charge together with its currency code.
    /// (Stands beside the portal price enums it uses.)
    /// </summary>
    [DataContract]
    public class CatalogItem
    {
        [DataMember]
        public Guid CatalogId { get; set; }

        [DataMember]
        public Guid ObjectId { get; set; }

        /// <summary>
        /// Key of the item's row in the catalog items grid.
        /// </summary>
        [DataMember]
        public string UniqueKey { get; set; }

        [DataMember]
        public string ArticleId { get; set; }

        [DataMember]
        public string PortalName { get; set; }

        [DataMember]
        public int Level { get; set; }

        [DataMember]
        public Guid GroupId { get; set; }

        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public Guid? ServiceGroup { get; set; }

        [DataMember]
        public Guid? Parent { get; set; }

        [DataMember]
        public bool Visible { get; set; }

        [DataMember]
        public bool CustomPrice { get; set; }

        [DataMember]
        public PaymentMethod PaymentMethod { get; set; }

        [DataMember]
        public PaymentCycle PaymentCycle { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public string AmountCc { get; set; }

        [DataMember]
        public decimal InstallationCharge { get; set; }

        [DataMember]
        public string InstallationChargeCc { get; set; }

        [DataMember]
        public decimal RepairCharge { get; set; }

        [DataMember]
        public string RepairChargeCc { get; set; }

        [DataMember]
        public decimal UninstallationCharge { get; set; }

        [DataMember]
        public string UninstallationChargeCc { get; set; }

        [DataMember]
        public ServicePriceType PaymentInSet { get; set; }

        [DataMember]
        public decimal ChargeInSet { get; set; }

        [DataMember]
        public string ChargeInSetCc { get; set; }
    }
}
