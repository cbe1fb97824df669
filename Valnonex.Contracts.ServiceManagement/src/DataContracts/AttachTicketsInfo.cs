/*
 * Plain request linking one ticket, by TiketObjectId, to an array of related ticket ids.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class AttachTicketsInfo
    {
        public Guid TiketObjectId { get; set; }

        public Guid[] RelatedTicketsObjectId { get; set; }
    }
}
