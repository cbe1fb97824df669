/*
 * Declares incident operations served over WCF web HTTP. Each OperationContract member is a POST
 * whose JSON body is a single info object, except ReturnToRole, which reads the id from the query
 * string and the comment text from the body. Create returns a Guid, and the mobile and quick-call
 * queries return arrays. The trailing members carry no OperationContract, so WCF does not expose
 * them and they are used through the interface alone.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	[ServiceContract]
	public interface IIncidentService
	{
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Accept(AcceptIncidentsInfo acceptInfo);

		/// <summary>
		/// The UriTemplate binds objectId from the query string. With Bare body style, the
		/// remaining comments parameter is read straight from the JSON body as a plain string, not
		/// wrapped in an object.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,
			UriTemplate
				= "ReturnToRole?objectId={objectId}", BodyStyle = WebMessageBodyStyle.Bare)]
		void ReturnToRole(Guid objectId, string comments);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Pause(PauseIncidentsInfo pauseInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Close(CloseIncidentInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		Guid Create(IncidentTicketInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Rate(RatingInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Reopen(ReopenTicketCommonInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Withdraw(WithdrawInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Transmute(TransmutationInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void AddComment(CommentInfo commentInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Edit(EditIncidentsInfo editInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Forward(ForwardIncidentsInfo forwardInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Merge(MergeIncidentsInfo mergeInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void TrackWorkingTime(TrackTimeIncidentsInfo trackTimeInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Update(UpdateIncidentInfo updateInfo);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		IncidentTicketDetailsInfo[] GetIncidentsForMobile(GetIncidentsInfo getIncidentsInfo);

		/// <summary>
		/// OperationContract is required for WCF to expose this WebInvoke.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,
			UriTemplate = "QuickCalls")]
		QuickCallInfo[] GetQuickCalls(GetQuickCallsInfo info);

		/// <summary>
		/// From here on, members lack OperationContract, so WCF leaves them out of the service
		/// description. For the same reason, the parameterless GetQuickCalls overload can share its
		/// name with the exposed one.
		/// </summary>
		string GetUserQuickCallsAudienceWhereExpression(Guid userId);
		bool IsAlreadyMerged(Guid[] ids);
		int GetStatus(Guid incidentID);
		Guid[] GetQuickCalls(); 
		string GetEmpirumAssetId(Guid assetId);
		string GetSilverbackAssetId(Guid assetId);
	}
}
