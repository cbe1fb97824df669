/*
 * Exposes feedback over the WCF web HTTP model. A JSON POST registers a FeedbackServerInfo and
 * returns a Guid, a second POST uploads a file for that Guid, and a GET returns FeedbackServerInfo
 * entries as a JSON array.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	[ServiceContract(Namespace = "http://Valnonex.de")]
	[ServiceKnownType(typeof(FeedbackServerInfo))]
	public interface IFeedbackServerService
	{
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		Guid RegisterFeedback(FeedbackServerInfo feedbackInfo);

		/// <summary>
		/// The Stream parameter receives the raw request body, so feedbackId and fileName must come
		/// from the query string named in the UriTemplate.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "AttactFeedbackFile?feedbackId={feedbackId}&fileName={fileName}")]
		void AttactFeedbackFile(Guid feedbackId, string fileName, Stream fileData);

		[OperationContract]
		[WebGet(UriTemplate = "GetFeedbacks", RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		FeedbackServerInfo[] GetFeedbacks();
	}
}
