/*
 * Ticket search fixed to the problem type: the sealed TypeId override starts as the same GUID that
 * MergeProblemsInfo.ProblemTypeId holds.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class ProblemSearchRequest : TicketSearchRequest
    {
        public sealed override Guid TypeId { get; set; }

        public ProblemSearchRequest()
        {
            TypeId = new Guid("ae98d261-1761-4cdb-8675-9c1947799ad1");
        }
    }
}
