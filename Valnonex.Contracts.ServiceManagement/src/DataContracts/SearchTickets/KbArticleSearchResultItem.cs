/*
 * Row of a KB article search tagged with the SVMKBArticleType type name; EntityType always returns
 * that name, and DisplayString joins the number and subject.
 */
using System;
using Valnonex.Services.Description.Contracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TicketSearchResult" />.
  ///   It's intended for using with remoting
  /// </summary>
  [TypeName("SVMKBArticleType", true)]
  public class KbArticleSearchResultItem
  {
    public Guid Id { get; set; }
    /// <summary>
    /// The Identifier attribute is on ObjectId rather than Id.
    /// </summary>
    [Identifier]
    public Guid ObjectId { get; set; }
    public string TicketNumber { get; set; }
    public string Subject { get; set; }
    public int State { get; set; }
    public string StateString { get; set; }
    public string TypeString { get; set; }
    public string EntityType => "SVMKBArticleType";

    /// <summary>
    /// The Service attribute links the int Type to SVMKBArticlePickupType.
    /// </summary>
    [Service("SVMKBArticlePickupType")]
    public int Type { get; set; }
    public DateTime LastRevisedOn { get; set; }
    public string LastRevisedBy { get; set; }

    public float RatingAverage { get; set; }
    public float RatingsCount { get; set; }
    public string Solution { get; set; }
    
    /// <summary>
    /// Virtual and recomputed on each read; for example, number KB-1 with subject Printer gives
    /// "KB-1: Printer", and a null subject gives "KB-1: ".
    /// </summary>
    public virtual string DisplayString => TicketNumber + ": " + Subject;
  }
}
