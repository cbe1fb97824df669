/*
 * Extends the ticket close data with settings for closing a problem: its related incidents and its
 * announcement.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// Closes problems; the Incident* values are used for the related incidents closed with them.
    /// </summary>
    [DataContract]
    public class ProblemCloseInfo : TicketCloseInfo
    {
        /// <summary>
        /// Nullable, so besides true and false it has an unset state, unlike
        /// SendMailToIncidentsUsers.
        /// </summary>
        [DataMember]
        public bool? CloseRelatedIncidents { get; set; }

        [DataMember]
        public bool SendMailToIncidentsUsers { get; set; }

        [DataMember]
        public bool RetireAnnouncement { get; set; }

        [DataMember]
        public int IncidentsClosingReason { get; set; }

        [DataMember]
        public int IncidentsErrorType { get; set; }

        [DataMember]
        public Guid IncidentsCategory { get; set; }

        [DataMember]
        public Guid IncidentAffectedAsset { get; set; }

        [DataMember]
        public Guid IncidentAffectedService { get; set; }

        /// <summary>
        /// A null array is the default when the caller sets nothing.
        /// </summary>
        [DataMember]
        public Guid[] IncidentsCausedByTickets { get; set; }

        /// <summary>
        /// Plain ints, matching the inherited ServicesAvailability and AssetsAvailability but
        /// applied to the incidents instead.
        /// </summary>
        [DataMember]
        public int IncidentsServicesAvailability { get; set; }

        [DataMember]
        public int IncidentsAssetsAvailability { get; set; }
    }
}
