/*
 * Collects the ticket attributes used as SLA input: category, user, asset, service, ticket type,
 * priority, impact, urgency and creation date.
 */
#region using

using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

#endregion

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
	public class TicketInfoForSla
	{
		public Guid Category { get; set; }
		public Guid User { get; set; }
		public Guid Asset { get; set; }
		public Guid Service { get; set; }
		public TicketType TicketType { get; set; }
		public int Priority { get; set; }
		public int Impact { get; set; }
		public int Urgency { get; set; }
		public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Priority starts at -1 while Impact and Urgency start at 0.
        /// </summary>
        public TicketInfoForSla()
        {
            Priority = -1;
        }
    }
}
