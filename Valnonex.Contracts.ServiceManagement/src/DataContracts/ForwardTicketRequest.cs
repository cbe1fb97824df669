/*
 * Request to forward tickets to a role id and a user id, with comments attached.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class ForwardTicketRequest
    {
        //name/id
        public Tuple<string, Guid>[] Tickets { get; set; }
        public Guid RoleId { get; set; }
        public Guid UserId { get; set; }
        public string Comments { get; set; }
    }
}
