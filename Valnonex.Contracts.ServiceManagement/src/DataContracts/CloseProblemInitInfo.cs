/*
 * Initial data for closing a problem: the shared close-ticket fields plus the problem's error
 * type, the announcements to retire, and the settings for related incidents.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CloseProblemInitInfo : CloseTicketInitInfo
    {
        /// <summary>
        /// Seeds incident closing reason 408, error type 1 and zero availability, the same incident
        /// values CloseChangeInitInfo uses. ErrorType itself starts at 0.
        /// </summary>
        public CloseProblemInitInfo()
        {            
            IncidentsClosingReason = 408;
            IncidentsErrorType = 1;
            IncidentsAssetsAvailability = 0;
            IncidentsServicesAvailability = 0;  
        }

        public int ErrorType { set; get; }    
        
        public bool RetireAnnouncementChecked { set; get; }
        public Guid[] RetireAnnouncements { set; get; }

        public Guid[] RelatedIncidents { set; get; }
        public int IncidentsClosingReason { set; get; }
        public int IncidentsErrorType { set; get; }
        public Guid IncidentsAffectedAssetId { set; get; }
        public int IncidentsAssetsAvailability { set; get; }
        public Guid IncidentsAffectedServiceId { set; get; }
        public int IncidentsServicesAvailability { set; get; }

        public Guid RelatedIncidentCategory { set; get; }
        public bool IsRelatedIncidents { get; set; }
        /// <summary>
        /// Nullable, and the constructor leaves it null.
        /// </summary>
        public bool? CloseRelatedIncidents { get; set; }
    }
}
