/*
 * Extends the bookmark service contract with closing a bookmark, with optional input data, and
 * finding active bookmarks for objects.
 */
using System;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface IWorkflowBookmark :IWorkflowBookmarkService 
    {
        void CloseBookmark(Guid bookmarkId, object inputData = null);
        Guid[] GetObjectsActiveBookmark(Guid[] objectIds);
    }

  
}
