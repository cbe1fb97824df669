/*
 * Service facade for problem records: it merges, closes and creates them through ActivityProblem
 * components supplied by the base facade. The Close overload that takes plain arguments packs them
 * into ProblemCloseInfo, deriving the HTML solution from the plain text, and delegates to the
 * info-based Close, which sets the mail flags on each problem before closing it.
 */
using System;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Common.Html;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.BizLogic.Services {
    public class ProblemService : BaseActivityFacade<ActivityProblem>, ISvmProblemService {

        public void MergeProblems(MergeTicketsInfo info) {
            // The target id is checked first, so an empty target fails even when there is nothing
            // to merge.
            if (info.TargetObjectId == Guid.Empty) {
                throw new ArgumentException("Target Problem Id is mandatory");
            }
            // A null or empty source list returns before the target component is created.
            if (info.ObjectIds == null || info.ObjectIds.Length == 0) {
                return; //nothing to do
            }
            ActivityProblem target = new ActivityProblem(info.TargetObjectId);
            target.MergeWith(info);
        }

        public void Close(Guid[] problemIds, string solution, int reason, int incidentReason, int errorType, bool emailToRelatedUsers, bool closeRelatedIncidents, bool emailToIncidentsUsers, bool retireAnnouncement, bool disableProceedWorkflow) {

            // SendMailToInitiator, InformFurtherUsers and SendMailToRelatedResponsibleUsers are
            // not set here and keep their ProblemCloseInfo defaults.
            ProblemCloseInfo info = new ProblemCloseInfo {
                SolutionText = solution,
                SolutionHTML = HtmlConverter.ConvertPlainTextToHtml(solution),
                ClosingReason = reason,
                IncidentsClosingReason = incidentReason,
                ErrorType = errorType,
                SendMailToUsers = emailToRelatedUsers,
                CloseRelatedIncidents = closeRelatedIncidents,
                SendMailToIncidentsUsers = emailToIncidentsUsers,
                RetireAnnouncement = retireAnnouncement,
                DisableProceedWorkflow = disableProceedWorkflow
            };
            Close(problemIds, info);
        }

        public void Close(Guid[] problemsId, ProblemCloseInfo info) {
            // Problems close one at a time with the same info; an exception stops the loop, and
            // problems closed before it stay closed.
            foreach (var id in problemsId) {
                var problem = CreateBusinessComponent(id);
                problem.SendMailToAttachedUsers = info.SendMailToUsers;
                problem.SendMailToInitiator = info.SendMailToInitiator;
                problem.InformFurtherUsers = info.InformFurtherUsers;
                problem.SendMailToRelatedResponsibleUsersOnClose = info.SendMailToRelatedResponsibleUsers;
                problem.Close(info);
            }
        }

        public Guid CreateProblem(ProblemInfo info) {
            // The component is built for the id carried in info, and its ObjectId after creation
            // is what the caller gets back.
            var problem = CreateBusinessComponent(info.ObjectID);
            problem.CreateProblem(info);
            return problem.ObjectId;
        }

    }
}
