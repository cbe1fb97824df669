/*
 * Holds, besides the inherited ticket close data, two matching groups of settings: one for the
 * related incidents and one for the related problems, each with a close flag, a mail flag, a
 * closing reason, an error type, a category and availability codes.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Close data of a change request, with the close data passed on to the related incidents
    /// and problems that are closed with it.
    /// </summary>
    [DataContract]
    public class ChangeCloseInfo : TicketCloseInfo
    {
        /// <summary>
        /// Nullable, so a value that was never set stays null and is told apart from false.
        /// </summary>
        [DataMember]
        public bool? CloseRelatedIncidents { get; set; }

        [DataMember]
        public bool SendMailToIncidentsUsers { get; set; }

        /// <summary>
        /// Plain int codes; a member left out of the message deserializes as 0.
        /// </summary>
        [DataMember]
        public int IncidentsClosingReason { get; set; }

        [DataMember]
        public int IncidentsErrorType { get; set; }

        /// <summary>
        /// Guid.Empty when no category is given.
        /// </summary>
        [DataMember]
        public Guid IncidentsCategory { get; set; }

        [DataMember]
        public int IncidentsServicesAvailability { get; set; }

        [DataMember]
        public int IncidentsAssetsAvailability { get; set; }

        /// <summary>
        /// Same layout as the incident group above, applied to problems.
        /// </summary>
        [DataMember]
        public bool? CloseRelatedProblems { get; set; }

        [DataMember]
        public bool SendMailToProblemsUsers { get; set; }

        [DataMember]
        public int ProblemsClosingReason { get; set; }

        [DataMember]
        public int ProblemsErrorType { get; set; }

        [DataMember]
        public Guid ProblemsCategory { get; set; }

        [DataMember]
        public int ProblemsServicesAvailability { get; set; }

        [DataMember]
        public int ProblemsAssetsAvailability { get; set; }
    }
}
