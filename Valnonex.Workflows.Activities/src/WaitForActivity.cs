/*
 * Suspends a workflow until a referenced object, such as a task, finishes, and then reports the
 * object's closing reason. Execute resolves the object ID and reads its current State. It returns
 * without waiting when the object is missing or already in a final state. Otherwise it registers a
 * bookmark with the bookmark service and creates a workflow bookmark named by that ID's string
 * form. When the bookmark is resumed, OnReadComplete parses that name back into the ID, finalises
 * the resumption with the service, and looks up the object linked to the bookmark to copy its
 * integer Reason into the output.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Data;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Valnonex.Contracts.Platform.Data;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Class WaitForActivity.
    /// </summary>
    /// <userdoc>
    /// 
    /// The Wait for Activity activity is responsible for waiting for the end of some service ticket. Very useful for Change workflows in order to wait for the end of a Task before starting the next one.
    /// </userdoc>
    [DisplayName("Wait For Activity")]
    public sealed class WaitForActivity : ObjectReferenceActivity
    {
        /// <summary>
        /// Gets or sets the activity.
        /// </summary>
        /// <value>The activity.</value>
        [Category("Input")]
        [DisplayName("Activity")]
        [RequiredArgument]
        public ObjectReference Activity { get; set; }


        /// <summary>
        /// Gets the result of the execution.
        /// </summary>
        /// <value>The result.</value>
        [Category("Output")]
        [DisplayName("Closing Reason")]
        public OutArgument<int> Reason { get; set; }

        /// <summary>
        /// Returning true lets the workflow go idle while the bookmark created in Execute waits to
        /// be resumed.
        /// </summary>
        protected override bool CanInduceIdle {get{return true;}}


        public WaitForActivity() { DisplayName = "Wait for Activity"; }

        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            var provider = ext.Get<IDataReaderProvider>();
            using (var ctx = ext.CreateContextScope(context))
            {
                // An empty ID makes the activity finish at once, with no bookmark created and
                // Reason left unset.
                Guid objectId = processor.GetSingleObjectId(Activity);
                if (objectId != Guid.Empty)
                {
                    // create bookmark and wait for it's resumption
                    Guid bookmarkId = Guid.Empty;

                    // Only the first row is used. If the filter matches no row, a warning is
                    // logged and the activity completes without waiting.
                    DataRow[] res = provider.GetDataList("SPSCommonClassBase",
                        "State",
                        string.Format("[Expression-ObjectID] = '{0}'", objectId));

                    if (res.Length == 0)
                    {
                        LogManager.Log.Warning("Object with ID '{0}' does not exist. Bookmark will not be created.", objectId);
                        return;
                    }

                    // A missing or unparsable State falls back to 0, which is not one of the final
                    // states below, so waiting proceeds.
                    int currentState = ConvertHelper.ParseInt(res[0]["State"], 0);

                    //from ObjectStateValues class
                    if (currentState == 10013/*closed*/ || currentState == 204 /*OK(completed) for quick-survey*/ || currentState == 10024 /*canceled*/)
                    {
                        LogManager.Log.Warning("Object with ID '{0}' already closed. State = '{1}'. Bookmark will not be created.", objectId, currentState);
                        return;
                    }

                    // The lambda assigns the service's bookmark ID to bookmarkId through the
                    // closure, and that value then names the workflow bookmark below.
                    context.GetExtension<IExtensionExecutor>().Execute<IWorkflowBookmarkService>(
                        svc =>
                        {
                            bookmarkId = svc.CreateBookmark(new CreateWorkflowBookmarkInfo
                            {
                                Summary = "Wait Task Activity",
                                WorkflowProcessInstanceId = ctx.Extention.ProcessId,
                                ExternalObjectId = objectId
                            });
                        });

                    // The bookmark name must be the service's ID as a string, because
                    // OnReadComplete parses the name to find the record to finalise.
                    context.CreateBookmark(bookmarkId.ToString(), OnReadComplete);
                }
            }
        }


        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // A name that does not parse as a Guid gives Guid.Empty, so nothing is finalised and
            // Reason stays unset.
            var bookmarkId = ConvertHelper.ParseGuid(bookmark.Name, Guid.Empty);
            if (bookmarkId != Guid.Empty)
            {
                var ext = context.GetExtension<IExtensionExecutor>();

                using (var ctx = ext.CreateContextScope(context))
                {
                    // Finalising happens before the Reason lookup, so it runs even when no object
                    // row is found.
                    context.GetExtension<IExtensionExecutor>().Execute<IWorkflowBookmarkService>(svc => svc.FinaliseBookmarkResuming(bookmarkId));

                    IDataReaderProvider provider = ext.Get<IDataReaderProvider>();
                    // The subquery keeps only the object whose ID equals the ExternalObjectId
                    // stored on this bookmark record.
                    DataRow[] rows = provider.GetDataList("SPSCommonClassBase",
                        "Reason, Reason.DisplayString as DisplayString",
                        string.Format("EXISTS(SUBQUERY(PLSLWorkflowBookmarkClassBase As WB, WB.ID, WB.ID = '{0}' AND WB.ExternalObjectId = base.[Expression-ObjectID]))", bookmarkId));
                    if (rows.Length == 0)
                    {
                        LogManager.Log.Error("WaitActivity Bookmark (ID = {0}) is not associated with the Object", bookmarkId);
                    }
                    else
                    {
                        object res = rows[0]["Reason"];

                        // Only a boxed int is copied. A DBNull or any other type logs a warning
                        // and leaves Reason unset.
                        if (res is int)
                        {
                            Reason.Set(context,(int) res);
                        }
                        else
                        {
                            LogManager.Log.Warning("WaitActivity: The Reason attribute is not set in the Object referenced by Bookmark  (ID = {0})", bookmarkId);
                        }
                    }
                }
            }
        }
    }
}
