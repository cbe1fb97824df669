/*
 * Mailbox data for display. Every property is init-only, so values are fixed once an object
 * initializer sets them. It combines status, connection details, the current folder and folder
 * list, and processing settings such as activity type, queue profile, template, category, and
 * handling of absence messages and undelivery reports.
 */
using System.Collections.Generic;
using Valnonex.Clients.Mail.Contracts;
using Valnonex.Clients.Mail.Persistence.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class MailBoxDisplayInfo
    {
        public MailboxStatus Status { get; init; }
        public MailServerType ConnectionType { get; init; }

        public string ConnectionName { get; init; }
        public string Address { get; init; }
        public MailFolder Folder { get; init; }
        /// <summary>
        /// Nullable, so a missing count can be told apart from zero.
        /// </summary>
        public int? UnreadMessagesCount { get; init; }
        public IReadOnlyList<string> Folders { get; init; }
        public ActivityType ActivityType { get; init; }
        public string QueueProfile { get; init; }
        public string Template { get; init; }
        public string Category { get; init; }
        public bool ProcessAbsenceMessages { get; init; }
        public bool ProcesUndeliveryReports { get; init; }
    }
}
