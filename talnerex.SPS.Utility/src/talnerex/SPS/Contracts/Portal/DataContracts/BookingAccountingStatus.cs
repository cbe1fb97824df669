namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>Accounting state of a service booking (stored as int in AccountingStatus).</summary>
  public enum BookingAccountingStatus
  {
    NotStarted = 0,
    Pending = 1,
    Unaccounted = 2,
    Accounted = 3
  }
}
