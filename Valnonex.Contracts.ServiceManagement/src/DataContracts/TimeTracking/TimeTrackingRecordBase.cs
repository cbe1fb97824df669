/*
 * Serializable time entry shared by the personal and manager records. Its DisplayName attribute
 * names the TypeDisplayName field as the source of the shown name. Reported start and end, minutes
 * and the ReportedTime string are stored independently.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;
namespace Valnonex.Contracts.ServiceManagement.DataContracts.TimeTracking
{
  [DataContract]
  [DisplayName(Name = "TypeDisplayName", Type = DisplayNameTypes.FromField)]
  public class TimeTrackingRecordBase
  {
    [DataMember]
    public Guid ID { get; set; }

    [DataMember]
    public Guid ObjectId { get; set; }

    [DataMember]
    public Guid UserId { get; set; }

    [DataMember]
    public Guid ActivityId { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public DateTime ReportedEnd { get; set; }

    [DataMember]
    public DateTime ReportedStart { get; set; }

    /// <summary>
    /// ActivityTypeValue is the int code, and ActivityType holds its text.
    /// </summary>
    [DataMember]
    public int ActivityTypeValue { get; set; }

    [DataMember]
    public string ActivityType { get; set; }

    [DataMember]
    public DateTime CreatedDate { get; set; }

    /// <summary>
    /// A float that is not computed here from ReportedStart and ReportedEnd.
    /// </summary>
    [DataMember]
    public float Minutes { get; set; }
    
    [DataMember]
    public string Details { get; set; }

    [DataMember]
    public string ReportedTime { get; set; }

    [DataMember]
    public string DisplayName { get; set; }

    [DataMember]
    public string TypeDisplayName { get; set; }
    
    [DataMember]
    public bool ManuallyChanged { get; set; }
  }
}
