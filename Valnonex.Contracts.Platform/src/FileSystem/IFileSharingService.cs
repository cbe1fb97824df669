using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace Valnonex.Contracts.Platform.FileSystem
{
    /// <summary>
    /// Provides global download id aliasing.
    /// </summary>
    [ServiceContract]
    public interface IFileSharingService
    {
        /// <summary>
        /// Download file by ID.
        /// </summary>
        /// <param name="id">File ID.</param>
        /// <returns>The file content.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "DownloadFile?id={id}", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
        Stream DownloadFile(string id);
        
        
        /// <summary>
        /// Creates a global download link.
        /// </summary>
        /// <param name="filePath">The file for the download.</param>
        /// <returns>A unique download id.</returns>
        string CreateDownloadId(string filePath);
    }
}
