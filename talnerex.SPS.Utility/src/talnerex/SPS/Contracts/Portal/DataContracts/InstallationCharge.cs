namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// How the installation of a service is charged: not at all, once as a flat fee, through an
  /// additional installation service, or at the catalog price. Names callers use for the same
  /// kind are aliases.
  /// </summary>
  public enum InstallationCharge
  {
    None = 0,
    NoCharge = None,
    NotAvailable = None,
    SingleTime = 1,
    InstallationChargeOnce = SingleTime,
    FlatFee = SingleTime,
    FlatRate = SingleTime,
    Flatrate = SingleTime,
    WithFlatFee = SingleTime,
    FixedInstallationCharge = SingleTime,
    ByFixedValue = SingleTime,
    Charge = SingleTime,
    PerOccassionOrSingleUse = SingleTime,
    ViaAdditionalService = 2,
    AdditionalService = ViaAdditionalService,
    AdditionalInstallationService = ViaAdditionalService,
    WithInstallationService = ViaAdditionalService,
    ExtraService = ViaAdditionalService,
    AdditionalCharge = ViaAdditionalService,
    ByService = ViaAdditionalService,
    /// <summary>The installation costs the service's catalog price.</summary>
    Price = 3,
    CompleteCatalogPrice = Price,
    CostAddition = 4,
    InstallationChargeFirst = 5,
    Mandatory = 6,
    Payment = 7,
    PerContract = 8,
    PerUnit = 9,
    ServicePackageCharge = 10
  }
}
