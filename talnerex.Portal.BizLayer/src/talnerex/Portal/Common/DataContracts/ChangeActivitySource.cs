namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Where a change request came from (T(SVMActivityClassChange).EntryBy): OwnRequest is a change
    /// that its requestor entered himself in the portal (the change form stores 2).
    /// </summary>
    public enum ChangeActivitySource
    {
        OwnRequest = 2
    }
}
