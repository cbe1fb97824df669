/*
 * Test activity that suspends the workflow on a fixed bookmark and, once the host resumes it,
 * writes the resumed value to ResumedData.
 */
using System.ComponentModel;
using System.Activities;
using System.Windows;
using Valnonex.Workflows.Activities.Common.Data;

namespace Valnonex.Workflows.Activities.Approval
{
    [DisplayName("CreateTestBookmark")]
    public class CreateTestBookmark : ActivityBase
    {
        [DisplayName("BookmarkId")]
        [Category("Properties")]
        public ResourceDescriptor BookmarkId { get; set; }

        [DisplayName("Resumed Data")]
        [Category("Output")]
        public OutArgument<object> ResumedData { get; set; }

        public CreateTestBookmark()
        {
            DisplayName = "CreateTestBookmark";
        }

        protected override void Execute(NativeActivityContext context)
        {
            // The host must resume a bookmark named "testbookmark" for this activity to continue.
            context.CreateBookmark("testbookmark", OnReadComplete);
        }

        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // A null resumed value is replaced by the boxed integer 111.
            this.ResumedData.Set(context, value ?? 111);
        }

        protected override bool CanInduceIdle
        {
            get { return true; }
        }
    }

}
