namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// How often a service's price is charged (stored as int in PaymentCycle). Spellings callers
  /// use for the same cycle are aliases.
  /// </summary>
  public enum PaymentCycle
  {
    None = 0,
    OneTime = 1,
    Once = OneTime,
    Single = OneTime,
    OneTimePayment = OneTime,
    Montly = 2,
    FullMonth = Montly,
    Quartely = 3,
    Biannual = 4,
    Annual = 5,
    /// <summary>No recurring cycle: charged for as long as the booking lasts.</summary>
    Permanent = 6
  }
}
