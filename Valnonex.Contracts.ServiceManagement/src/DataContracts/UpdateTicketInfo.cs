using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TicketActivityInfo" />.
  ///   It's intended for using with remoting
  /// </summary>
  [Serializable]
  [DataContract]
  public abstract class UpdateTicketInfo : TicketBaseInfo, ITicketInfoJournalEntryAdd
  {
    #region Constructors

    /// <summary>
    /// This runs after the base constructor, so State ends as -1 here, not the 200 set for creates.
    /// </summary>
    protected UpdateTicketInfo()
    {
      SetDefaults();
    }

    #endregion

    /// <summary>
    /// The base hook runs first and sets State to 200. This one then overwrites it with -1, so an
    /// update that omits State carries -1 rather than 200.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
      SetDefaults();
    }

    private void SetDefaults()
    {
      State = -1;
    }

    #region Public properties

    [DataMember]
    public string JournalEntry { get; set; }

    [DataMember]
    public bool JournalEntryVisibleInPortal { get; set; }

    #endregion
  }
}
