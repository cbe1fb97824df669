namespace Valnonex.Clients.Mail.Persistence.Contracts
{
    /// <summary>
    /// Stored settings of a mailbox the email robot processes.
    /// </summary>
    public class MailboxConfiguration
    {
    }
}
