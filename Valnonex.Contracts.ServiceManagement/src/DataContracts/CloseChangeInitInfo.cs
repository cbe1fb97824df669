/*
 * Initial data for closing a change. It extends the shared close-ticket fields with the change's
 * own closing reason and availability, plus separate settings for related approvals, tasks,
 * problems, incidents and announcements. The constructor seeds the numeric codes, while id arrays,
 * categories and flags start at their type defaults: null, empty Guid or false.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
    public class CloseChangeInitInfo : CloseTicketInitInfo
    {
        /// <summary>
        /// Incidents get availability 0, while the change and its problems get 10. Problems and
        /// incidents share closing reason 408 and error type 1, the same incident values used by
        /// CloseProblemInitInfo and CloseProblemInfo.
        /// </summary>
        public CloseChangeInitInfo()
        {
            Reason = 10010;
            ServicesAvailability = 10;
            AssetsAvailability = 10;

            ApprovalsClosingReason = 10001;      
            TasksClosingReason = 411;
            ProblemsClosingReason = 408;
            ProblemsErrorType = 1;
            ProblemsAssetsAvailability = 10;
            ProblemsServicesAvailability = 10;
            IncidentsClosingReason = 408;
            IncidentsErrorType = 1;
            IncidentsAssetsAvailability = 0;
            IncidentsServicesAvailability = 0;    

        }   

        public int Reason { set; get; }
        public int ServicesAvailability { set; get; }
        public int AssetsAvailability { set; get; }

        public int ApprovalsClosingReason { get; set; }
        public Guid[] RelatedApprovals { get; set; }

        public int TasksClosingReason { get; set; }
        public Guid[] RelatedTasks { get; set; }

        public Guid[] RelatedProblems { get; set; }

        public Guid RelatedProblemCategory { set; get; }
        public bool IsRelatedProblems { get; set; }
        /// <summary>
        /// The constructor leaves this null, so a third state besides true and false remains
        /// possible. CloseRelatedIncidents behaves the same way.
        /// </summary>
        public bool? CloseRelatedProblems { get; set; }
        public int ProblemsClosingReason { set; get; }
        public int ProblemsErrorType { set; get; }
        public int ProblemsAssetsAvailability { set; get; }
        public int ProblemsServicesAvailability { set; get; }

        public Guid[] RelatedIncidents { get; set; }
        public int IncidentsClosingReason { set; get; }
        public int IncidentsErrorType { set; get; }
        public int IncidentsAssetsAvailability { set; get; }
        public int IncidentsServicesAvailability { set; get; }

        public Guid RelatedIncidentCategory { set; get; }
        public bool IsRelatedIncidents { get; set; }
        public bool? CloseRelatedIncidents { get; set; }

        public bool RetireAnnouncementChecked { set; get; }
        public Guid[] RetireAnnouncements { set; get; }

    }
}
