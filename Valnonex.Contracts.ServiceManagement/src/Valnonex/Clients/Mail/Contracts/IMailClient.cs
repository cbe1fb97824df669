namespace Valnonex.Clients.Mail.Contracts
{
    /// <summary>
    /// Connection to a mailbox, handed to the email robot's message processor.
    /// </summary>
    public interface IMailClient
    {
    }
}
