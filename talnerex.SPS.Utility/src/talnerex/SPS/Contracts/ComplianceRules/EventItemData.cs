using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ComplianceRules
{
  /// <summary>A named value of an event item (e.g. "RecipientIDs").</summary>
  [DataContract]
  public class EventItemData
  {
    public EventItemData(string name, string value)
    {
      this.Name = name;
      this.Value = value;
    }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string Value { get; set; }
  }
}
