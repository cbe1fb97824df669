/*
 * Holds one catalog portfolio entry's service links, prices, charges, payment settings and
 * visibility as plain settable properties with no logic.
 */
using System;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.BizLayer.Components
{
    public class CatalogPortfolioItemInfo
    {
        /// <summary>
        /// Id, Service, Parent and ServiceGroup are Guid values, so unset ones read as Guid.Empty
        /// rather than null.
        /// </summary>
        public Guid Id { get; set; }
        public Guid Service { get; set; }
        public Guid Parent { get; set; }
        public decimal Amount { get; set; }
        public bool CustomPrice { get; set; }
        public bool Visible { get; set; }
        public PaymentCycle PaymentCycle { get; set; }
        public PaymentMethod PaymentMethod { get; set; }
        public decimal ChargeInSet { get; set; }
        public ServicePriceType PaymentInSet { get; set; }
        public decimal InstallationCharge { get; set; }
        public decimal UnInstallationCharge { get; set; }
        public decimal RepairCharge { get; set; }
        public Guid ServiceGroup { get; set; }
    }
}
