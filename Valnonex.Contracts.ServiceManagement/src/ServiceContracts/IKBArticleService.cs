/*
 * Declares knowledge-base article operations for WCF web HTTP. Rating and advanced search are JSON
 * POSTs, a simple search is a JSON GET, and SendKbArticle has no web attribute.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using talnerex.SPS.Contracts.ServiceManager.DataContracts.KBArticle;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
	using talnerex.SPS.Contracts.ServiceManager.DataContracts;

	[ServiceContract]
	public interface IKBArticleService
	{
		[OperationContract]
		[WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json)]
		void Rate(RatingInfo info);

		[OperationContract]
		[WebInvoke(UriTemplate = "Portal/GetKBArticles", Method = "POST", RequestFormat = WebMessageFormat.Json,
			ResponseFormat
				= WebMessageFormat.Json)]
		KBArticlesSerachResponse GetKBArticlesAdvanced(KBArticlesSerachRequest request);

		/// <summary>
		/// The query key s binds to searchTerm, so a request for Portal/KBArticles?s=printer passes
		/// "printer".
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "Portal/KBArticles?s={searchTerm}", RequestFormat = WebMessageFormat.Json,
			ResponseFormat = WebMessageFormat.Json)]
		KBArticlesSerachResponse GetKBArticles(string searchTerm);

		[OperationContract]
		void SendKbArticle(KbEmailInfo email);
	}
}
