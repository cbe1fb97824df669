/*
 * Declares a WCF contract for workflow bookmarks. CreateBookmark returns an id, and the close,
 * cancel and resume-finalising calls then take that id.
 */
using Valnonex.ServiceRepository.Contracts.DataContracts;
using System;
using System.ServiceModel;

namespace Valnonex.ServiceRepository.Contracts.ServiceContracts
{
    [ServiceContract()]
    public interface IWorkflowBookmarkService
    {
        [OperationContract()]
        void CloseBookmark(Guid bookmarkId, string inputData);

        [OperationContract()]
        Guid CreateBookmark(CreateWorkflowBookmarkInfo task);

        [OperationContract()]
        void CancelBookmark(Guid bookmarkId);

        [OperationContract()]
        void FinaliseBookmarkResuming(Guid bookmarkId);

        [OperationContract()]
        void TerminateInstanceOpenBookmarks(Guid instanceId);

        /// <summary>
        /// inputData defaults to null for callers compiled against this interface.
        /// </summary>
        [OperationContract()]
        void CloseObjectRelatedBookmarks(Guid objectId, string inputData = null);
    }
}
