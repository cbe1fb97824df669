/*
 * Declares ticket operations that work across ticket types. The exposed web operations accept,
 * take over, return to role, forward, close, pause and reopen tickets, all by POST. Creation, time
 * tracking, deadlines, recurrence and entity type lookup stay interface-only. Create chooses the
 * kind of ticket through its TicketType argument.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	[ServiceContract]
	public interface ITicketManagementService
	{
		Guid Create(TicketType ticketType, TicketCreateInfo info);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Accept(Guid[] ids);

		[OperationContract]
		[WebInvoke(Method = "POST")]
		void TakeOver(Guid[] ticketIds);

		/// <summary>
		/// The template variable {ticketId} must match the parameter name, so WCF can bind
		/// it; keep the names identical.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,
			UriTemplate
				= "ReturnToRole?objectId={ticketId}", BodyStyle = WebMessageBodyStyle.Bare)]
		void ReturnToRole(Guid ticketId, string comments);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Forward(ForwardTicketsInfo data);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Close(CloseIncidentsInfo data);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		void Pause(RequestPauseTicketsInfo data);

		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Reopen(RequestReopenTicketsInfo data);

		/// <summary>
		/// This member and the ones below have no OperationContract, so WCF does not publish them.
		/// </summary>
		void TrackWorkingTime(TrackTimeTicketsInfo data);

		void SetDeadline(DeadlineTicketRequest data);

		void SetRecurrency(RecurrencyTicketRequest data);

		string GetTicketEntityType(Guid ticketId);
	}
}
