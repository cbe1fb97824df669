/*
 * Bookmark details from IBookmarkRepository.GetBookmarkInfo: workflow name, instance id and
 * bookmark state.
 */
using System;

namespace Valnonex.Workflows.Contracts.Bookmark
{
    public class ResumeBookmarkInfo
    {
        public string WorkflowName { get; set; }

        public Guid InstanceId { get; set; }

        public BookmarkState State { get; set; }
    }
}
