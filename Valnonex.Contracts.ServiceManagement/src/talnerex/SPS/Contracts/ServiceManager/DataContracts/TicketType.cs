namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Kind of activity. Change is the change request under its shorter name.
    /// </summary>
    public enum TicketType
    {
        Ticket = 0,
        Incident = 1,
        ServiceRequest = 2,
        Problem = 3,
        ChangeRequest = 4,
        Change = ChangeRequest,
        Task = 5,
        GroupTicket = 6,
        Event = 7
    }
}
