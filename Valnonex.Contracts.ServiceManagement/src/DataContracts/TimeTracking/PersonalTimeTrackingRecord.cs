/*
 * Adds no members, so it serializes exactly the base fields under its own contract type.
 */
using System.Runtime.Serialization;
using Valnonex.Services.Description.Contracts;
namespace Valnonex.Contracts.ServiceManagement.DataContracts.TimeTracking
{
  [DataContract]
  [DisplayName(Name = "TypeDisplayName", Type = DisplayNameTypes.FromField)]
  public class PersonalTimeTrackingRecord : TimeTrackingRecordBase
  {
  }
}
