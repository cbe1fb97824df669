namespace Valnonex.Contracts.Platform.Email
{
    /// <summary>
    /// Mail address kinds.
    /// </summary>
    public enum AddressKind
    {
        /// <summary>
        /// Equals "from".
        /// </summary>
        From = 1,

        /// <summary>
        /// Equals "sender".
        /// </summary>
        Sender = 2,

        /// <summary>
        /// Displays the address that should be used in reply messages.
        /// </summary>
        ReplyTo = 3,

        /// <summary>
        /// Indicates that the SMTP service delivers the email to the specified address.
        /// </summary>
        To = 4,

        /// <summary>
        /// Indicates that the SMTP service delivers the email to the specified address, but excludes the address from the header.
        /// </summary>
        Bcc = 5,

        /// <summary>
        /// Indicates that the SMTP service delivers the email message to the specified address and includes the address in the header.
        /// </summary>
        CC = 6
    }
}
