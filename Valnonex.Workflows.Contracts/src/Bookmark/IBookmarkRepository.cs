using System;

namespace Valnonex.Workflows.Contracts.Bookmark
{
    /// <summary>
    /// Creator and activation of Bookmarked workflow instances.
    /// </summary>
    public interface IBookmarkRepository
    {
        /// <summary>
        /// Gets bookmark information.
        /// </summary>
        /// <param name="bookmarkId">The bookmark Id.</param>
        ResumeBookmarkInfo GetBookmarkInfo(Guid bookmarkId);

        /// <summary>
        /// Updates state of active bookmark.
        /// </summary>
        /// <param name="bookmarkId">The bookmark id.</param>
        /// <param name="newState">The new state of the bookmark.</param>
        void UpdateState(Guid bookmarkId, BookmarkState newState);

        /// <summary>
        /// Terminates all open bookmarks for workflow instance.
        /// </summary>
        /// <param name="instanceId">The instance id.</param>
        void TerminateInstanceOpenBookmarks(Guid instanceId);

        /// <summary>
        /// Bookmarks workflow instance resuming finalization
        /// </summary>
        void FinalizeBookmarkResuming(Guid bookmarkId);

        /// <summary>
        /// Takes all bookmark data as one CreateWorkflowBookmarkInfo, so adding a field does not
        /// change this signature; returns a Guid.
        /// </summary>
        Guid Create(CreateWorkflowBookmarkInfo task);

        /// <summary>
        /// Batch query: all object ids go in one call, and the matching Guids come back as an
        /// array.
        /// </summary>
        Guid[] GetObjectsActiveBookmark(Guid[] objectIds);
    }
}
