/*
 * Ticket search fixed to one type by a sealed TypeId override; the uppercase GUID string parses
 * the same as lowercase.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class ServiceRequestSearchRequest : TicketSearchRequest
    {
        public sealed override Guid TypeId { get; set; }

        public ServiceRequestSearchRequest()
        {
            TypeId = new Guid("173ADD94-1FF9-E611-E182-60E327035D31");
        }
    }
}
