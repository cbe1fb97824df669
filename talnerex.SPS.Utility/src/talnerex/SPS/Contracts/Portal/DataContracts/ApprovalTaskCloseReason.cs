namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// Why an approval task was closed (SPSCommonClassBase.Reason). Callers name the refusal
  /// Declined, Refused or Denied.
  /// </summary>
  public enum ApprovalTaskCloseReason
  {
    None = 0,
    Approved = 1,
    Declined = 2,
    Refused = Declined,
    Denied = Declined,
    /// <summary>Some of the task's bookings were approved, the others declined.</summary>
    DeclinedSomeBookings = 3,
    Withdraw = 4,
    /// <summary>Decided by the catalog configuration (no decider needed).</summary>
    CatalogConfiguration = 5
  }
}
