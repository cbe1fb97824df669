using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  /// <summary>
  /// One object an event happened to (type, object, time in UTC) and the values handed on to the rule.
  /// </summary>
  [DataContract]
  public class EventItem
  {
    public EventItem(Guid typeId, Guid objectId, DateTime date)
    {
      this.TypeId = typeId;
      this.ObjectId = objectId;
      this.Date = date;
      this.Data = new List<EventItemData>();
    }

    [DataMember]
    public Guid TypeId { get; set; }

    [DataMember]
    public Guid ObjectId { get; set; }

    [DataMember]
    public DateTime Date { get; set; }

    [DataMember]
    public List<EventItemData> Data { get; set; }
  }
}
