/*
 * Search request whose TypeId always reads the static TaskTypeId GUID.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  public class TaskSearchRequest : TicketSearchRequest
  {
    public static readonly Guid TaskTypeId = new Guid("2bd82345-74d9-4fa5-9159-9fd506343cc7");

    public override Guid TypeId => TaskTypeId;
  }
}
