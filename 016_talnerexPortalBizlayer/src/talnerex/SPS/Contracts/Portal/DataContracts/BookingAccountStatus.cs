namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Accounting status of a booking (AccountingStatus column, values of BookingAccountingStatus); a cancelled booking is not accounted.
    /// </summary>
    public enum BookingAccountStatus
    {
        NotStarted = BookingAccountingStatus.NotStarted,
        Pending = BookingAccountingStatus.Pending,
        Unaccounted = BookingAccountingStatus.Unaccounted,
        Accounted = BookingAccountingStatus.Accounted,
        Cancelled = 4
    }
}
