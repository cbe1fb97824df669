/*
 * Declares the operations a ticket-closing helper service offers. Most members take a set of
 * ticket or incident object ids and return aggregated info, lookup dictionaries or flags, and
 * CloseIncidents applies a CloseActivityInfo. Only members marked with OperationContract become
 * WCF operations. The rest can be called only through the C# interface. Several members return
 * more than one value through out or ref parameters instead of a result type.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	[ServiceContract]
	public interface ICloseTicketHelperService
	{
		CloseIncidentInitInfo GetInitInfo(IEnumerable<Guid> objectIds, string ticketType = null);

		CloseProblemInitInfo GetProblemInitInfo(IEnumerable<Guid> objectIds);

		CloseTaskInitInfo GetTaskInitInfo(IEnumerable<Guid> objectIds);

		CloseChangeInitInfo GetChangeInitInfo(IEnumerable<Guid> objectIds);

		Guid[] GetInitiators(List<Guid> ticketIds);

		Guid[] GetAttachedUsers(List<Guid> ticketIds, bool includeInitiator);

		AffectedByIncident GetAffectedAssetAndService(IEnumerable<Guid> incidentIds);

		int GetIncidentErrorType(IEnumerable<Guid> incidentIds);

		/// <summary>
		/// Returns nothing itself; the related incident and problem ids come back only through the
		/// two out arrays.
		/// </summary>
		void GetRelatedActivities(Guid[] ticketsObjectId, out Guid[] relatedIncidentsId, out Guid[] relatedProblemsId);

		[OperationContract]
		bool GetAttachedUserNotificationFlag(List<Guid> objectIds);

		void InitCloseRelatedValues(Guid[] activitiesObjectId, out bool closeRelatedIncidents,
			out bool closeRelatedProblems);

		[OperationContract]
		void InitSendMailToUserValues(IEnumerable<Guid> objectIds, out bool sendMailToUser,
			out bool sendMailToAttachedUsers);

		[OperationContract]
		Guid GetIncidentsTicketCategory(Guid[] ticketObjectIds);

		/// <summary>
		/// Both strings are ref, so the caller's current text and HTML go in and are replaced by
		/// whatever the service sets. As an operation contract, both travel in the request and in
		/// the reply.
		/// </summary>
		[OperationContract]
		void InitializeSolution(Guid[] ticketObjectIds, ref string solutionText, ref string solutionHtml);

		[OperationContract]
		CloseTicketSolution GetSolutionFromKbArticle(Guid kbArticleId);

		Dictionary<Guid, Guid> GetAnnouncements(IEnumerable<Guid> ticketObjectIds);

		[OperationContract]
		Dictionary<string, string> GetCloseReasons(int state, int stateGroup);

		[OperationContract]
		Dictionary<string, string> GetAvailabilities();

		[OperationContract]
		Dictionary<string, string> GetApprovalReasons();

		[OperationContract]
		Dictionary<string, string> GetErrorTypes();

		[OperationContract]
		Dictionary<string, string> GetTaskReasons();

		[OperationContract]
		void CloseIncidents(CloseActivityInfo closeData);

		[OperationContract]
		AffectedByIncident GetAffectedByIncident(Guid incidentId);


		/// <summary>
		/// The nullable return lets the service answer with null when an incident has no error
		/// type, instead of forcing an enum value.
		/// </summary>
		[OperationContract]
		ActivityErrorType? GetErrorType(Guid incidentId);

	}
}
