/*
 * Search request whose constructor sets TypeId to a fixed GUID.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  public class ChangeSearchRequest : TicketSearchRequest
  {
    /// <summary>
    /// Sealed, so subclasses cannot override it, though the setter stays public.
    /// </summary>
    public sealed override Guid TypeId { get; set; }

    public ChangeSearchRequest()
    {
      TypeId = new Guid("036888D0-7E44-4E0B-8572-F53E76D10826");
    }
  }
}
