namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// State of a portal order (and of its bookings as the order shows them), from submission
  /// through approval and provisioning to acceptance. Names callers use for the same state are
  /// aliases.
  /// </summary>
  public enum OrderState
  {
    NotStarted = 0,
    OrderOpen = 1,
    Submitted = OrderOpen,
    OG = OrderOpen,
    OrderReopened = 2,
    Reopened = OrderReopened,
    OrderPendingApproval = 3,
    PendingApproval = OrderPendingApproval,
    AwaitApproval = OrderPendingApproval,
    WaitingApproval = OrderPendingApproval,
    InApproval = OrderPendingApproval,
    DecisionRequired = OrderPendingApproval,
    WaitingForDecision = OrderPendingApproval,
    /// <summary>Waiting for an earlier approval step to finish.</summary>
    OrderStepWaiting = 4,
    Approved = 5,
    Declined = 6,
    Rejected = Declined,
    Denied = Declined,
    DeclineConfirmed = Declined,
    Proceeding = 7,
    InProgress = Proceeding,
    Executed = Proceeding,
    Provisioning = 8,
    ProvisioningInProgress = Provisioning,
    Provisioned = 9,
    Delivered = Provisioned,
    ProvisioningFailed = 10,
    FulfillmentFailed = ProvisioningFailed,
    ProvisioningSkipped = 11,
    ForAcceptance = 12,
    PendingAcceptance = ForAcceptance,
    PendingAssemblyPending = 13,
    Fulfilled = 14,
    Completed = Fulfilled,
    Finished = Fulfilled,
    Closed = Fulfilled,
    Canceled = 15,
    Cancelled = Canceled,
    Withdrawn = Canceled,
    Terminated = Canceled,
    CancelRequested = 16,
    WithdrawnAwaitingApproval = CancelRequested,
    Deleted = 17
  }
}
