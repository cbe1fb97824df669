namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Journal entry types the portal writes for its approval tasks.
    /// </summary>
    public enum JournalAction
    {
        FinishApprovalTask = 1
    }
}
