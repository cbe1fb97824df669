// Stand-in for two services of the service desk application module, which is not among these parts:
// the close-ticket helper of its close dialog and the user's workspace selection. ActivityService is
// built with both. No workspaces are kept here, so the user has no current workspace; nothing in these
// parts calls the close-ticket helper, so each of its calls is refused.
using System;
using System.Collections.Generic;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.ServiceManager.Contracts.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using ICloseTicketHelperService = Valnonex.Contracts.ServiceManagement.ServiceContracts.ICloseTicketHelperService;

namespace Valnonex.ServiceManager.Contracts.ServiceContracts
{
    /// <summary>
    /// One object serves both interfaces. The workspace side answers with no workspace, and every
    /// close-ticket helper member fails at once with NotSupportedException, so only the workspace
    /// call can be used without a guard.
    /// </summary>
    public class ServiceDeskApplicationStandIn : IWorkspaceService, ICloseTicketHelperService
    {
        /// <summary>
        /// Always null, so callers reading the user's workspace must treat the result as no
        /// workspace set rather than dereference it.
        /// </summary>
        public WorkspaceInfo GetUserCurrentWorkspace() => null;

        /// <summary>
        /// The default ticketType is never looked at; any arguments, null included, end in the same
        /// exception.
        /// </summary>
        public CloseIncidentInitInfo GetInitInfo(IEnumerable<Guid> objectIds, string ticketType = null) => throw NotInThisBuild();

        public CloseProblemInitInfo GetProblemInitInfo(IEnumerable<Guid> objectIds) => throw NotInThisBuild();

        public CloseTaskInitInfo GetTaskInitInfo(IEnumerable<Guid> objectIds) => throw NotInThisBuild();

        public CloseChangeInitInfo GetChangeInitInfo(IEnumerable<Guid> objectIds) => throw NotInThisBuild();

        public Guid[] GetInitiators(List<Guid> ticketIds) => throw NotInThisBuild();

        public Guid[] GetAttachedUsers(List<Guid> ticketIds, bool includeInitiator) => throw NotInThisBuild();

        public AffectedByIncident GetAffectedAssetAndService(IEnumerable<Guid> incidentIds) => throw NotInThisBuild();

        public int GetIncidentErrorType(IEnumerable<Guid> incidentIds) => throw NotInThisBuild();

        /// <summary>
        /// A method may throw before assigning its out parameters, so the caller's
        /// relatedIncidentsId and relatedProblemsId are never set; the same holds for the other out
        /// members.
        /// </summary>
        public void GetRelatedActivities(Guid[] ticketsObjectId, out Guid[] relatedIncidentsId, out Guid[] relatedProblemsId) => throw NotInThisBuild();

        public bool GetAttachedUserNotificationFlag(List<Guid> objectIds) => throw NotInThisBuild();

        public void InitCloseRelatedValues(Guid[] activitiesObjectId, out bool closeRelatedIncidents, out bool closeRelatedProblems) => throw NotInThisBuild();

        public void InitSendMailToUserValues(IEnumerable<Guid> objectIds, out bool sendMailToUser, out bool sendMailToAttachedUsers) => throw NotInThisBuild();

        public Guid GetIncidentsTicketCategory(Guid[] ticketObjectIds) => throw NotInThisBuild();

        /// <summary>
        /// The ref strings keep the caller's values because the throw comes first; a caller
        /// catching the exception sees solutionText and solutionHtml unchanged.
        /// </summary>
        public void InitializeSolution(Guid[] ticketObjectIds, ref string solutionText, ref string solutionHtml) => throw NotInThisBuild();

        public CloseTicketSolution GetSolutionFromKbArticle(Guid kbArticleId) => throw NotInThisBuild();

        public Dictionary<Guid, Guid> GetAnnouncements(IEnumerable<Guid> ticketObjectIds) => throw NotInThisBuild();

        public Dictionary<string, string> GetCloseReasons(int state, int stateGroup) => throw NotInThisBuild();

        public Dictionary<string, string> GetAvailabilities() => throw NotInThisBuild();

        public Dictionary<string, string> GetApprovalReasons() => throw NotInThisBuild();

        public Dictionary<string, string> GetErrorTypes() => throw NotInThisBuild();

        public Dictionary<string, string> GetTaskReasons() => throw NotInThisBuild();

        /// <summary>
        /// Closing incidents through this member fails too, so no close data is written.
        /// </summary>
        public void CloseIncidents(CloseActivityInfo closeData) => throw NotInThisBuild();

        public AffectedByIncident GetAffectedByIncident(Guid incidentId) => throw NotInThisBuild();

        /// <summary>
        /// Fails like the rest instead of giving null, so a caller cannot read a null error type as
        /// unknown.
        /// </summary>
        public ActivityErrorType? GetErrorType(Guid incidentId) => throw NotInThisBuild();

        /// <summary>
        /// Builds a fresh exception on each call, always with the same message; each member throws
        /// it itself, so the stack trace starts at the member that was called.
        /// </summary>
        private static NotSupportedException NotInThisBuild()
            => new NotSupportedException("The service desk application's close-ticket helper is not part of this build.");
    }
}
