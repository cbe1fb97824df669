/*
 * Flat row returned by a ticket search that pairs int codes for State and Reason with string
 * forms, a state color, an archive flag and responsibility names.
 */
using System;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TicketSearchResult" />.
  ///   It's intended for using with remoting
  /// </summary>
  public class TicketSearchResultItem
  {
    public Guid Id { get; set; }
    public Guid TypeId { get; set; }
    public string TypeName { get; set; }
    public string TicketNumber { get; set; }
    public string Subject { get; set; }
    public string Description { get; set; }
    public string Solution { get; set; }
    /// <summary>
    /// State holds an int code, which is kept apart from the StateString text.
    /// </summary>
    public int State { get; set; }
    public string StateString { get; set; }
    public string StateColor { get; set; }
    public int Reason { get; set; }
    public string ReasonString { get; set; }
    public string ClassName { get; set; }
    public DateTime OpenedOn { get; set; }
    public string OpenedBy { get; set; }
    /// <summary>
    /// Built on each read from TicketNumber and Subject, and virtual so subclasses can change it.
    /// </summary>
    public virtual string DisplayString => TicketNumber + ": " + Subject;
    public bool Archived { get; set; }
    public string Category { get; set; }
    public string ResponsibleUser { get; set; }
    public string ResponsibleRole { get; set; }
  }
}
