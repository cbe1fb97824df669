using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="ChangeTicketInfo" />.
  ///   It's intended for using with remoting
  /// </summary>
  [DataContract]
  public class UpdateChangeInfo : ChangeTicketInfo, ITicketInfoJournalEntryAdd
  {
    /// <summary>
    /// These members repeat the interface so they go into this contract's own serialized payload.
    /// </summary>
    [DataMember]
    public string JournalEntry { get; set; }

    [DataMember]
    public bool JournalEntryVisibleInPortal { get; set; }
  }
}
