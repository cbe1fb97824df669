namespace Valnonex.Clients.Mail.Persistence.Contracts
{
    /// <summary>
    /// Kind of activity a mailbox creates from the messages it receives.
    /// </summary>
    public enum ActivityType
    {
    }
}
