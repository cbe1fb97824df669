/*
 * Plain holder of a ticket category's id, parent id and default impact, urgency, priority and
 * recipient role.
 */
using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Represents Ticket Category business object
    /// </summary>
    public class TicketCategory
    {
        public Guid Id { get; set; }
        public int DefaultImpact { get; set; }
        public int DefaultUrgency { get; set; }
        public int DefaultPriority { get; set; }
        public Guid DefaultRecipientRole { get; set; }
        public Guid Parent { get; set; }
    }
}
