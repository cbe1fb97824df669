using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TaskTicketInfo" />.
  ///   It's intended for using with remoting
  /// </summary>
  [DataContract]
  public class CreateTaskInfo : TicketBaseInfo
  {
    /// <summary>
    /// Only creation of a task carries this flag. Update contracts derive elsewhere and never see
    /// it.
    /// </summary>
    [DataMember]
    public bool SkipSettingOwner { get; set; }
  }
}
