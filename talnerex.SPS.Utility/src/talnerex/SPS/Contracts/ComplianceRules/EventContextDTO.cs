using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  /// <summary>
  /// An event raised for one compliance rule: the objects it happened to, each with its type,
  /// time and named values.
  /// </summary>
  [DataContract]
  public class EventContextDTO
  {
    public EventContextDTO(Guid complianceRuleId)
    {
      this.ComplianceRuleId = complianceRuleId;
      this.Items = new List<EventItem>();
    }

    [DataMember]
    public Guid ComplianceRuleId { get; set; }

    [DataMember]
    public List<EventItem> Items { get; set; }
  }
}
