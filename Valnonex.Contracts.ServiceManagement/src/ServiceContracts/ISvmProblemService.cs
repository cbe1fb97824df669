/*
 * Declares problem merging, problem creation returning a Guid, and two Close overloads: one with
 * loose codes and flags, and one with a ProblemCloseInfo.
 */
using System;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	public interface ISvmProblemService
	{
		void MergeProblems(MergeTicketsInfo info);

		void Close(Guid[] problemsId, string solution, int reason, int incidentReason, int errorType,
			bool emailToRelatedUsers, bool closeRelatedIncidents, bool emailToIncidentsUsers,
			bool retireAnnouncement, bool disableProceedWorkflow);

		void Close(Guid[] problemsId, ProblemCloseInfo info);

		Guid CreateProblem(ProblemInfo info);
	}
}
