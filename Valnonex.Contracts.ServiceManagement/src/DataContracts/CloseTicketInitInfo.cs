/*
 * Fields shared by every close-ticket form, which the change, problem and task variants inherit:
 * solution HTML, initiator and attached user ids, two notification flags, the ticket category and
 * attachment file ids.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CloseTicketInitInfo
    {
        public string SolutionHtml { set; get; }
        public Guid[] InitiatorIds { set; get; }
        public Guid[] AttachedUserIds { set; get; }
        public bool NotifyRelatedUsers { set; get; }
        public bool NotifyAttachedUsers { set; get; }
        public Guid TicketCategory { set; get; }
        
        public Guid[] AttachmentFileIDs { get; set; }
    }
}
