namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// State of an approval task (SPSCommonClassBase.State). An open task waits for its decider
  /// (10022, the state the change approval queries use); callers name it Open, Openned, Active,
  /// Running or Undecided.
  /// </summary>
  public enum ApprovalTaskState
  {
    /// <summary>Created for a later approval step; not yet open for a decision.</summary>
    Waiting = 10021,
    Open = 10022,
    Openned = Open,
    Active = Open,
    Running = Open,
    Undecided = Open,
    Closed = 10023,
    /// <summary>Closed at creation because the decider approved before (automatic approval).</summary>
    AutoApprove = 10024,
    /// <summary>Closed because one unique decider already decided the bookings.</summary>
    DecidedUniqDecider = 10025
  }
}
