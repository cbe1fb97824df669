/*
 * Extends the base time record with team IDs, team text, a member ID and a member name, and takes
 * its display name from the TypeDisplayName field.
 */
using System;
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;
namespace Valnonex.Contracts.ServiceManagement.DataContracts.TimeTracking
{
  [DataContract]
  [DisplayName(Name = "TypeDisplayName", Type = DisplayNameTypes.FromField)]
  public class ManagerTimeTrackingRecord : TimeTrackingRecordBase
  {
    /// <summary>
    /// TeamsId holds GUIDs, while Teams is one string.
    /// </summary>
    [DataMember]
    public Guid[] TeamsId { get; set; }

    [DataMember]
    public string Teams { get; set; }

    [DataMember]
    public Guid MemberId { get; set; }

    [DataMember]
    public string Member { get; set; }
  }
}
