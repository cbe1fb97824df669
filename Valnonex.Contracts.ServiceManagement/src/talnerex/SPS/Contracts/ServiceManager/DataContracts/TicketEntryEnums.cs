using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Channel an incident, service request or change came in by (column EntryBy).
    /// </summary>
    [DataContract]
    public enum IncidentEntry
    {
        [EnumMember] Recipient = 0,
        [EnumMember] WebClient = 1,
        [EnumMember] SSP = 2,
        [EnumMember] Phone = 3
    }

    /// <summary>
    /// Who raised a problem (column EntryBy of SPSActivityClassGroupTicket).
    /// </summary>
    [DataContract]
    public enum ProblemEntry
    {
        [EnumMember] User = 0,
        [EnumMember] Announcement = 1
    }

    /// <summary>
    /// State of a task (SPSCommonClassBase.State of SPSActivityTypeBase): the activity codes.
    /// </summary>
    public enum TaskState
    {
        SVMTask_New = ActivityState.New,
        SVMTask_Accepted = ActivityState.Accepted,
        SVMTask_InProcess = ActivityState.InProcess,
        SVMTask_Paused = ActivityState.Paused,
        SVMTask_Closed = ActivityState.Closed
    }

    /// <summary>
    /// Type of a change request (column ChangeType of SVMActivityClassChange).
    /// </summary>
    public enum ChangeType
    {
        SVMChange_Normal = 1,
        SVMChange_Standard = 2,
        SVMChange_Emergency = 3
    }

    /// <summary>
    /// Status of a communication of the service availability center (ESMActivityClassCommunication.Status).
    /// </summary>
    public enum CommunicationUpdateStatus
    {
        SAC_Scheduled = 0,
        SAC_Published = 1
    }
}
