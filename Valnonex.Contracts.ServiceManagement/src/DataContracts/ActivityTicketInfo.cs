/*
 * Holds a flat summary of one ticket, with related records referenced by Guid and impact, urgency,
 * priority and state stored as plain integers.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  /// Plain summary of a ticket. Guid fields that are not set stay Guid.Empty.
  /// </summary>
  public class ActivityTicketInfo
  {
    public Guid Id { get; set; }
    public Guid TypeId { get; set; }
    /// <summary>
    /// Unlike the Guid fields, TicketNumber and Subject are strings and stay null when never set.
    /// </summary>
    public string TicketNumber { get; set; }
    public Guid Category { get; set; }
    public Guid User { get; set; }
    public Guid Recipient { get; set; }
    public Guid RecipientRole { get; set; }
    public Guid Asset { get; set; }
    public Guid Service { get; set; }
    public Guid AssetAffected { get; set; }
    public Guid ServiceAffected { get; set; }
    public int Impact { get; set; }
    public int Urgency { get; set; }
    public int Priority { get; set; }
    public int State { get; set; }
    /// <summary>
    /// Left unset, this reads as DateTime.MinValue.
    /// </summary>
    public DateTime CreatedDate { get; set; }
    public string Subject { get; set; }
  }
}
