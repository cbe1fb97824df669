namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// How a service's price is formed (stored as int in PriceType / CombinedServicePriceType).
  /// </summary>
  public enum ServicePriceType
  {
    None = 0,
    Free = 1,
    Price = 2,
    Normal = 3,
    Standard = 4,
    Variable = 5,
    OneTimePrice = 6,
    PerUnit = 7,
    Micro = 8,
    Charge = 9,
    Surcharge = 10,
    Included = 11,
    Additional = 12,
    AdditionalOnce = 13,
    Uninstallation = 14,
    /// <summary>Priced only on request (request for change).</summary>
    RfC = 15,
    ChangeRequired = 16,
    ChargeInSet = 17,
    CombinedWithSurcharge = 18,
    SetTotalPrice = 19,
    Set20ByQuantity = 20,
    Set40ByQuantity = 21,
    ServicePriceFixedSetWithText = 22,
    ServicePriceFixedSetWithoutText = 23,
    ServicePriceFreeDefined = 24,
    ServicePriceIncludedInSet = 25,
    ServicePriceIncludes = 26,
    /// <summary>Combined service priced by the state of its surcharge.</summary>
    OnStateSurcharge = 27,
    /// <summary>Combined service priced by the state of its provisioning service.</summary>
    OnStateProvisioningService = 28,
    /// <summary>Combined service priced by the state of its component (child) services.</summary>
    OnStateComponentService = 29
  }
}
