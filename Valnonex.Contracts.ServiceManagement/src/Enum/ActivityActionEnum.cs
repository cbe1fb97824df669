namespace Valnonex.Contracts.ServiceManagement.Enum
{
    /// <summary>
    /// Journal action of a ticket close (CloseTicketInfo/CloseChangeInfo.ActivityAction); the
    /// same numbers as talnerex.SPS.Contracts.ServiceManager.DataContracts.ActivityAction.
    /// </summary>
    public enum ActivityActionEnum
    {
        Cancel = talnerex.SPS.Contracts.ServiceManager.DataContracts.ActivityAction.Canceled
    }
}
