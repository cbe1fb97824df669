using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Tickets to pause (TypeIds and ObjectIds are parallel), with the reason, the comment as
    /// plain text and HTML, and the reminder date (DateTime.MinValue: none).
    /// </summary>
    [DataContract]
    public class PauseTicketsInfo
    {
        [DataMember]
        public Guid[] TypeIds { get; set; }

        [DataMember]
        public Guid[] ObjectIds { get; set; }

        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public string CommentsHtml { get; set; }

        [DataMember]
        public int Reason { get; set; }

        [DataMember]
        public DateTime ReminderDate { get; set; }

        [DataMember]
        public bool NotEscalateWhilePaused { get; set; }
    }
}
