/*
 * A WCF contract for listing applications, fetching one application's details by id, and posting a
 * configuration update, all in JSON. The known-type attributes register both result types with the
 * serializer.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Valnonex.Contracts.Platform.Shell
{
	[ServiceContract(Namespace = "http://Valnonex.de")]
	[ServiceKnownTypeAttribute(typeof(ApplicationDetails))]
	[ServiceKnownTypeAttribute(typeof(ApplicationInfo))]
	public interface IApplicationService
	{
		[OperationContract]
		[WebGet(UriTemplate = "Applications",
			RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		ApplicationInfo[] GetAplications();

		[OperationContract]
		[WebGet(UriTemplate = "ApplicationDetails?id={id}",
			RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		ApplicationDetails GetAplicationDetails(Guid id);

		/// <summary>
		/// Without a UriTemplate, the operation name is the path, and the bare JSON body is the
		/// configuration itself.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST",
			RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		void UpdateApplicationConfiguration(ApplicationConfiguration configuration);
	}
}
