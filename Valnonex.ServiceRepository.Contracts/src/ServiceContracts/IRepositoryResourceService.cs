/*
 * WCF REST contract for repository files. It uploads and downloads assemblies and images,
 * downloads XAML by version id, and looks up versions for named files. It also handles package
 * export and import with previews, image listing, and feedback. Query-string values in each
 * UriTemplate bind to the parameters of the same name, and the single unbound Stream parameter
 * carries the raw request body.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.Faults;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
	[ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
	public interface IRepositoryResourceService
	{
		#region Contract

		/// <summary>
		/// The file name comes from the query string and the body stream holds the assembly bytes;
		/// the Guid is returned as JSON.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "AssemblyUpload?file={fileName}", ResponseFormat = WebMessageFormat.Json)]
		Guid AssemblyUpload(string fileName, Stream fileStream);

		[OperationContract]
		[WebGet(UriTemplate = "Assembly?file={fileName}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		Stream AssemblyDownload(string fileName);

		/// <summary>
		/// versionId is a string because WCF binds UriTemplate path segments only to string
		/// parameters.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "Xaml/{versionId}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		Stream XamlDownload(string versionId);

		/// <summary>
		/// No response format is set here, unlike AssemblyUpload, and nothing is returned.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "ImageUpload?file={fileName}")]
		void ImageUpload(string fileName, Stream fileStream);

		[OperationContract]
		[WebGet(UriTemplate = "Image?file={fileName}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		Stream ImageDownload(string fileName);

		/// <summary>
		/// POSTs the component ids in the body and streams the exported package back.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "Export")]
		Stream Export(Guid[] componentIds);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "ImageVersions")]
		FileVersion[] GetImageVersions(string[] fileNames);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "AssemblyVersions")]
		FileVersion[] GetAssemblyVersions(string[] fileNames);

		/// <summary>
		/// release and publish are bound from the query string, as in
		/// Import?release=true&amp;publish=false; the body stream is the package, and parse errors
		/// come back as XamlParseErrorFault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(XamlParseErrorFault))]
		[WebInvoke(Method = "POST", UriTemplate = "Import?release={release}&publish={publish}")]
		void Import(bool release, bool publish, Stream packageData);

		/// <summary>
		/// Takes the same ids as Export but returns a RepositoryPackage object instead of a stream.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "ExportPreview")]
		RepositoryPackage ExportPreview(Guid[] componentIds);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "ImportPreview", RequestFormat = WebMessageFormat.Json)]
		RepositoryPackage ImportPreview(Stream packageData);

		/// <summary>
		/// WebInvoke with Method GET behaves like WebGet; f and s carry the folder and the search
		/// pattern.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "Images?f={folder}&s={searchPattern}", RequestFormat = WebMessageFormat.Json)]
		ImageInfo[] GetImages(string folder, string searchPattern);

		/// <summary>
		/// Takes the feedback as JSON, and FeedbackEnabled lets clients check whether sending is
		/// available.
		/// </summary>
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "Feedback", RequestFormat = WebMessageFormat.Json)]
		void SendFeedback(FeedbackInfo feedback);

		[OperationContract]
		[WebInvoke(Method = "GET", UriTemplate = "FeedbackEnabled", RequestFormat = WebMessageFormat.Json)]
		bool FeedbackEnabled();

		#endregion
	}
}
