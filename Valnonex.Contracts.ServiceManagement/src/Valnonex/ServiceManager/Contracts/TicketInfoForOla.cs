using System;

namespace Valnonex.ServiceManager.Contracts.ServiceContracts
{
    /// <summary>
    /// Tickets for which suitable OLAs are looked up: the responsible role, the tickets, and
    /// optionally the ticket type name and priority (or impact and urgency to compute it).
    /// </summary>
    public class TicketInfoForOla
    {
        public Guid RoleID { get; set; }

        public Guid[] ObjectIDs { get; set; }

        public string TicketType { get; set; }

        public int? Priority { get; set; }

        public int? Impact { get; set; }

        public int? Urgency { get; set; }
    }
}
