/*
 * Serializable close data for one activity, named by Id; ProblemCloseInfo and TaskCloseInfo derive
 * from it and inherit every member.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// How an activity is closed: reason, error type, availabilities, solution (plain and HTML)
    /// and who is told.
    /// </summary>
    [DataContract]
    public class TicketCloseInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// An int here, whereas TaskInfo types its ActivityAction with the ActivityAction enum.
        /// </summary>
        [DataMember]
        public int ActivityAction { get; set; }

        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public int ClosingReason { get; set; }

        [DataMember]
        public int ErrorType { get; set; }

        [DataMember]
        public int ServicesAvailability { get; set; }

        [DataMember]
        public int AssetsAvailability { get; set; }

        [DataMember]
        public Guid TicketCategory { get; set; }

        [DataMember]
        public string SolutionText { get; set; }

        [DataMember]
        public string SolutionHTML { get; set; }

        [DataMember]
        public bool SendMailToInitiator { get; set; }

        /// <summary>
        /// Nullable, like NotifyResponsible, so null stays distinct from false; SendMailToInitiator
        /// and SendMailToRelatedResponsibleUsers are plain bools that default to false.
        /// </summary>
        [DataMember]
        public bool? SendMailToUsers { get; set; }

        [DataMember]
        public bool SendMailToRelatedResponsibleUsers { get; set; }

        /// <summary>
        /// Extra recipients as user Guids; the array stays null unless the caller sets it.
        /// </summary>
        [DataMember]
        public Guid[] InformFurtherUsers { get; set; }

        [DataMember]
        public bool? NotifyResponsible { get; set; }

        [DataMember]
        public bool DisableProceedWorkflow { get; set; }
    }
}
