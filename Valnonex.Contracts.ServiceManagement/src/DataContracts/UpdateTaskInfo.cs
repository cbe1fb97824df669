using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TaskTicketInfo" />.
  ///   It's intended for using with remoting
  /// </summary>
  [DataContract]
  public class UpdateTaskInfo : UpdateTicketInfo
  {
  }
}
