/*
 * Serializable ticket contract that serves as the base for create and update requests. The
 * constructor calls SetDefaults, and the OnDeserializing hook calls it again, because
 * DataContractSerializer does not run constructors. Members missing from an incoming message
 * therefore keep these defaults instead of zero. UpdateTicketInfo then sets State to -1 over them.
 */
#region
using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

#endregion

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  /// <summary>
  ///   The fields in this Class are equal to <see cref="TicketActivityInfo" />.
  ///   It's intended for using with remoting
  /// </summary>
  [Serializable]
  [DataContract]
  public class TicketBaseInfo
  {
    #region Constructors

    public TicketBaseInfo()
    {
      SetDefaults();
    }

    #endregion

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
      SetDefaults();
    }

    /// <summary>
    /// Sets five int codes to -1 and State to 200, so unset values differ from 0.
    /// </summary>
    private void SetDefaults()
    {
      EntryBy = -1;
      Priority = -1;
      Impact = -1;
      Urgency = -1;
      State = 200;
      TaskType = -1;
      // Stamped with the current UTC time at construction and at the start of each
      // deserialization; a Deadline present in the message overwrites it afterwards.
      Deadline = DateTime.UtcNow;
      // Both start as Guid.Empty, not null, so with IsRequired = false an omitted member
      // deserializes to Guid.Empty.
      SLA = Guid.Empty;
      Service = Guid.Empty;
    }

    #region Public properties

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public Guid Template { get; set; }

    [DataMember(IsRequired = false)]
    public Guid? Service { get; set; }

    [DataMember]
    public string TicketNumber { get; set; }

    /// <summary>
    /// Starts at 200 here; UpdateTicketInfo replaces this with -1.
    /// </summary>
    [DataMember]
    public int State { get; set; }

    [DataMember]
    public int Priority { get; set; }

    [DataMember]
    public int Urgency { get; set; }

    [DataMember]
    public int Impact { get; set; }

    [DataMember]
    public bool CloseOnTasksCompletion { get; set; }

    [DataMember]
    public Guid Creator { get; set; }

    [DataMember]
    public string Subject { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string Solution { get; set; }

    [DataMember]
    public Guid Category { get; set; }

    [DataMember]
    public Guid ResponsibleRole { get; set; }

    [DataMember]
    public Guid ResponsibleUser { get; set; }

    [DataMember(IsRequired = false)]
    public Guid? SLA { get; set; }

    [DataMember]
    public int EntryBy { get; set; }

    /// <summary>
    /// Nullable, yet it holds a time after construction unless null is assigned explicitly.
    /// </summary>
    [DataMember(IsRequired = false)]
    public DateTime? Deadline { get; set; }

    /// <summary>
    /// The relation arrays get no default and stay null when not supplied.
    /// </summary>
    [DataMember]
    public Guid[] RelatedUsers { get; set; }

    [DataMember]
    public Guid[] ConfigurationItems { get; set; }

    [DataMember]
    public Guid[] SimpleServiceForms { get; set; }

    [DataMember]
    public Guid[] RelatedAssets { get; set; }

    [DataMember]
    public Guid[] RelatedTasks { get; set; }

    [DataMember]
    public Guid User { get; set; }

    /// <summary>
    /// Nullable bools default to null, which leaves three states: unset, true and false.
    /// </summary>
    [DataMember]
    public bool? NotifyResponsible { get; set; }

    [DataMember]
    public ActivityNotificationMode NotificationMode { get; set; }

    [DataMember]
    public int TaskType { get; set; }

    [DataMember]
    public bool NewInformationReceived { get; set; }

    [DataMember]
    public bool? NotifyRelatedUsers { get; set; }

    [DataMember]
    public bool RecalculateResponsibleRole { get; set; }

    [DataMember]
    public Guid QueueProfile { get; set; }

    /// <summary>
    /// Unlike SLA, OLA gets no default, so it stays null when the message omits it.
    /// </summary>
    [DataMember(IsRequired = false)]
    public Guid? OLA { get; set; }

    [DataMember]
    public Guid[] Bookings { get; set; }

    #endregion
  }
}
