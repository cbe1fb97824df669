namespace Valnonex.Clients.Mail.Contracts
{
    /// <summary>
    /// Kind of mail server a mailbox is read from.
    /// </summary>
    public enum MailServerType
    {
    }
}
