/*
 * Ticket search fixed to one type: the sealed TypeId override is set in the constructor to a
 * constant GUID.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class IncidentSearchRequest : TicketSearchRequest
    {
        public sealed override Guid TypeId { get; set; }

        public IncidentSearchRequest()
        {
            TypeId = new Guid("fe098714-ac94-47f1-9724-df5bac86b3fb");
        }
    }
}
