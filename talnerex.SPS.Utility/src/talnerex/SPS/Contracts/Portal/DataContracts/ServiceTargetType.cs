namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// What a service is booked for besides its recipient: a domain account, a computer or either.
  /// Names callers use for the same target are aliases.
  /// </summary>
  public enum ServiceTargetType
  {
    None = 0,
    NoTargetSelection = None,
    NotTarget = None,
    NotAvailable = None,
    Undefined = None,
    Account = 1,
    UserWithDomainAccount = Account,
    Computer = 2,
    UserWithComputer = Computer,
    AccountOrComputer = 3,
    UserWithDomainAccountAndComputer = AccountOrComputer,
    All = AccountOrComputer
  }
}
