namespace talnerex.SPS.Contracts.Portal.DataContracts
{
  /// <summary>
  /// How a service is paid (stored as int in PaymentMethod). Spellings callers use for the same
  /// method are aliases.
  /// </summary>
  public enum PaymentMethod
  {
    NoPayment = 0,
    None = NoPayment,
    DoNotSet = NoPayment,
    Free = NoPayment,
    /// <summary>An amount of money per booking.</summary>
    InMoney = 1,
    Amount = InMoney,
    OneTime = 2,
    Onetime = OneTime,
    OneTimePayment = OneTime,
    Recurring = 3,
    RecurringPayment = Recurring,
    Reoccuring = Recurring,
    Subscription = Recurring,
    PerUse = 4,
    UsageBased = PerUse,
    /// <summary>Included in the price of the parent service.</summary>
    Included = 5,
    PackageCount = 6,
    PaymentMethodPerItem = 7,
    ByBankTransfer = 8,
    CreditCard = 9,
    CompanyReady = 10,
    /// <summary>Paid by the recipient of the booking.</summary>
    Recipient = 11
  }
}
