namespace Valnonex.Clients.Mail.Contracts
{
    /// <summary>
    /// Folder of a mailbox the email robot reads.
    /// </summary>
    public enum MailFolder
    {
    }
}
