namespace Valnonex.Clients.Mail.Persistence.Contracts
{
    /// <summary>
    /// Stored state of a mailbox.
    /// </summary>
    public enum MailboxStatus
    {
    }
}
