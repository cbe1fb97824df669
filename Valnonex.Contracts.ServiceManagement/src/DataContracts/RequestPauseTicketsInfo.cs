/*
 * Pause request for several tickets: their ids, a reminder date, comments, an integer reason and a
 * NotEscalateWhilePaused flag.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class RequestPauseTicketsInfo
{
    [DataMember]
    public Guid[] ObjectIds { get; set; }
    [DataMember]
    public DateTime ReminderDate { get; set; }
    [DataMember]
    public string Comments { get; set; }
    [DataMember]
    public int Reason { get; set; }
    [DataMember]
    public bool NotEscalateWhilePaused { get; set; }
}
