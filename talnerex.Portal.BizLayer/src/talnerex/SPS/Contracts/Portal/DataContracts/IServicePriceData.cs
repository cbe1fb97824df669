using System;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// The price data of a service that the catalog adjusts: the catalog it is taken from, the
    /// price and its currency, payment method and cycle, the price inside a combined service and
    /// the (un)installation and repair charges and services.
    /// </summary>
    public interface IServicePriceData : IServiceCostInfo
    {
        Guid GetId();

        string PriceCC { get; set; }

        ServicePriceType PriceType { get; set; }

        decimal ChargeInSet { get; set; }

        string PaymentMethodDisplayString { get; set; }

        string PaymentCycleDisplayString { get; set; }

        InstallationCharge InstallationChargeType { get; set; }

        InstallationCharge UninstallationChargeType { get; set; }

        InstallationCharge RepairChargeType { get; set; }

        decimal AdditionalInstallationCharge { get; set; }

        decimal AdditionalUninstallationCharge { get; set; }

        decimal AdditionalRepairCharge { get; set; }

        IServicePriceData AdditionalInstallationService { get; set; }

        IServicePriceData AdditionalUninstallationService { get; set; }

        IServicePriceData AdditionalRepairService { get; set; }
    }
}
