namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Accounting status of a booking (AccountingStatus column; the other values are those of
    /// BookingAccountingStatus); a cancelled booking is not accounted.
    /// </summary>
    public enum BookingAccountStatus
    {
        Cancelled = 4
    }
}
