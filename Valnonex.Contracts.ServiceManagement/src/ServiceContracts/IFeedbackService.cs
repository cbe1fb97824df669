/*
 * Declares a JSON web contract with a POST that sends a FeedbackInfo and a GET that returns a
 * boolean.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using DataContracts;

	[ServiceContract]
	public interface IFeedbackService
	{
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json,
			BodyStyle
				= WebMessageBodyStyle.WrappedResponse)]
		void Send(FeedbackInfo feedbackInfo);

		[OperationContract]
		[WebInvoke(Method = "GET", RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		bool Enabled();
	}
}
