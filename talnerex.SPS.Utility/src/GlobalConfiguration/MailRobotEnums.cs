/*
 * Enumerations for mail server, mailbox, ticket type and folder settings; no member has an
 * explicit value, so its declaration order sets its number.
 */
namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    // Values stored as integers in SPSGlobalConfigurationClassServiceDesk / SPSGlobalConfigurationClassMailBox.

    public enum GlobalConfigurationMailServerFailTimeUnit
    {
        /// <summary>
        /// Minutes is 0, Hours 1 and Days 2, so reordering the members changes what the stored
        /// numbers mean.
        /// </summary>
        Minutes,
        Hours,
        Days
    }

    public enum GlobalConfigurationMailServerType
    {
        POP3,
        IMAP,
        Exchange
    }

    public enum GlobalConfigurationMailboxStatus
    {
        OK,
        Failed
    }

    public enum GlobalConfigurationTicketType
    {
        Unknown
    }

    public enum GlobalConfigurationMailFolderType
    {
        Inbox
    }
}
