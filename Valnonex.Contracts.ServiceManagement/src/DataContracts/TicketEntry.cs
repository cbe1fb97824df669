/*
 * Data-contract enum of ticket entry channels; EnumMember on all six values makes each
 * serializable by name.
 */
using System.Runtime.Serialization;
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  [DataContract]
  public enum TicketEntry
  {
    [EnumMember]
    Phone,
    [EnumMember]
    Email,
    [EnumMember]
    Portal,
    [EnumMember]
    CatalogOrder,
    [EnumMember]
    EventTrigger,
    [EnumMember]
    Feedback,
  }
}
