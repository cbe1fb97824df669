/*
 * Mailbox settings sent for validation: server, server type and SSL, mailbox and account, an
 * optional password change, folder type codes, and tenant, client and service connection fields.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class MailBoxValidationInfo
    {
        public Guid MailBoxId { get; set; }

        public string ServerName { get; set; }

        /// <summary>
        /// Server type and the folder types are plain ints here, not the enums MailBoxDisplayInfo
        /// uses.
        /// </summary>
        public int ServerType { get; set; }

        public bool UseSSL { get; set; }

        public string MailBox { get; set; }

        public string Account { get; set; }

        public bool IsSetChangePassword { get; set; }

        public string Password { get; set; }

        public int FolderType { get; set; }

        public int MoveToFolderType { get; set; }

        public int MoveToFolderIgnoredType { get; set; }
        
        public string TenantID { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public Guid ServiceConnection { get; set; }
    }
}
