/*
 * Declares a WCF contract with one HTTP GET operation that streams a file back. The URI template's
 * query values bind by name to the method's parameters.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.ServiceRepository.Contracts.Faults;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract(Namespace = "http://valnonex.com/Services/ServiceRepository/v1")]
    public interface IServiceConnectionService
    {
        /// <summary>
        /// The connection value must parse as a Guid. Errors reach clients as
        /// ServiceConnectionFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionFault))]
        [WebGet(UriTemplate = "File?file={fileLink}&connection={connectionId}&mimeTypes={supportedMimeTypes}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream FileDownload(string fileLink, Guid connectionId, string supportedMimeTypes);
    }
}
