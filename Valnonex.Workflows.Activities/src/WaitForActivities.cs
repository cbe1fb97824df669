/*
 * Suspends the workflow until tracked activities close. Execute resolves the referenced activities
 * and skips those already closed. For each open one it registers an external bookmark with the
 * bookmark service and a workflow bookmark named by that bookmark's ID, keeping the waited-on IDs
 * in an implementation variable. On each resume, OnReadComplete finalises the bookmark and queries
 * which waited-on IDs are now closed, publishing them as ClosedActivityIds. If some are still open
 * and a condition is set, it runs CompletionCondition. A true result removes the remaining
 * bookmarks here and asks the bookmark service to end the instance's open ones.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Wait For Activities")]
    public sealed class WaitForActivities : ObjectReferenceActivity
    {
        #region Properties

        [Category("Input")]
        [DisplayName("Activity IDs")]
        [RequiredArgument]
        public System.Collections.Generic.List<ObjectReference> ActivityIds { get; set; }

        [Category("Properties")]
        [DisplayName("Completion Condition")]
        public Activity<bool> CompletionCondition {get; set;}
        #endregion

        #region Outputs
        [DisplayName("Closed Activities IDs")]
        [Category("Outputs")]
        public OutArgument<Guid[]> ClosedActivityIds {get;set;}
        #endregion

        /// <summary>
        /// Must be true because Execute creates bookmarks; the runtime rejects bookmark creation
        /// from an activity that cannot go idle.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        /// <summary>
        /// Holds the IDs that were open when bookmarks were created; it is read again on every
        /// resume.
        /// </summary>
        Variable<Guid[]> _objectIds;

        public WaitForActivities()
            : base()
        {
            DisplayName = "Wait for Activities";
            _objectIds = new Variable<Guid[]>();
        }

        protected override void Execute(NativeActivityContext context)
        {
            // With no references the activity completes at once and ClosedActivityIds is not set.
            if (ActivityIds == null || ActivityIds.Count == 0)
                return;
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();

            IDataReaderProvider provider = extensionExecutor.Get<IDataReaderProvider>();

            using (IWorkflowContextScope ctx = extensionExecutor.CreateContextScope(context))
            {
                // Dynamic references get a result schema object if they lack one and are marked as
                // CI before resolution.
                foreach (DynamicObjectReference obj in ActivityIds.Where(obj => obj is DynamicObjectReference).AsEnumerable())
                {
                    if (obj.ResultSchemaObject == null)
                        obj.ResultSchemaObject = new SchemaObjectDescriptor();

                    obj.ResultSchemaObject.SchemaObjectType = SchemaObjectType.CI;
                }

                var objIds = processor.GetMultipleObjectIds(ActivityIds, null);


                if (objIds.Length > 0)
                {
                    Guid bookmarkId = Guid.Empty;
                    DataRow[] rows = provider.GetDataList("SPSActivityClassBase", "[Expression-ObjectID] as ObjId, T(SPSCommonClassBase).State As State",
                        AsqlHelper.BuildInCondition("[Expression-ObjectID]", objIds));

                    // No rows means no bookmarks, so the activity completes without waiting.
                    if (rows.Length == 0)
                    {
                        LogManager.Log.Warning("Object with ID '{0}' does not exist. Bookmark will not be created.", objIds);
                        return;
                    }

                    System.Collections.Generic.List<Guid> resultObjectIds = new System.Collections.Generic.List<Guid>();
                    foreach (DataRow row in rows)
                    {
                        int state = ConvertHelper.ParseInt(row["State"], 0);

                        Guid objectId = (Guid)row["ObjId"];

                        switch (state)
                        {
                            // These three state values are treated as closed, the same set
                            // OnReadComplete queries for.
                            case 10013:
                            case 204:
                            case 10024:
                                // Check if the object is closed
                                LogManager.Log.Warning("Activity with ID '{0}' already closed. State = '{1}'. Bookmark will not be created.", objectId, state);
                                break;
                            default:
                                // The ID returned by the bookmark service names the workflow
                                // bookmark, so resuming by that ID reaches OnReadComplete.
                                context.GetExtension<IExtensionExecutor>().Execute<IWorkflowBookmarkService>(svc =>
                                {
                                    bookmarkId = svc.CreateBookmark(new CreateWorkflowBookmarkInfo() 
                                    { 
                                        Summary = "Wait Task Activity",
                                        WorkflowProcessInstanceId = ctx.Extention.ProcessId,
                                        ExternalObjectId = objectId
                                    });
                                });

                                resultObjectIds.Add(objectId);
                                context.CreateBookmark(bookmarkId.ToString(), OnReadComplete);
                                break;
                        }
                    }

                    // Only open IDs are stored. If every activity was already closed, no bookmark
                    // exists and the activity completes.
                    _objectIds.Set(context, resultObjectIds.ToArray());
                }
            }
        }

        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // A name that does not parse gives Guid.Empty, which skips the query. closedObjectIds
            // then stays null, so the condition is not run.
            Guid bookmarkId = ConvertHelper.ParseGuid(bookmark.Name, Guid.Empty);
            Guid[] objectIds = _objectIds.Get(context);
            Guid[] closedObjectIds = null;
            if (bookmarkId != Guid.Empty)
            {
                IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();
                IDataReaderProvider provider = extensionExecutor.Get<IDataReaderProvider>();

                using (extensionExecutor.CreateContextScope(context))
                {
                    extensionExecutor.Execute<IWorkflowBookmarkService>(svc => svc.FinaliseBookmarkResuming(bookmarkId));

                    // If A and B are awaited and only A is closed, the rows hold A and
                    // ClosedActivityIds becomes [A].
                    DataRow[] rows = provider.GetDataList("SPSCommonClassBase", "[Expression-ObjectID] as ObjID",
                        string.Format("({0}) AND State IN ({1}, {2}, {3})", 
                            AsqlHelper.BuildInCondition("[Expression-ObjectID]", objectIds), 204, 10013, 10024));
                    closedObjectIds = rows.Select(row => (Guid)row["ObjID"]).ToArray();
                    ClosedActivityIds.Set(context, closedObjectIds);
                }
            }

            // The condition runs only when fewer activities are closed than were awaited.
            if (CompletionCondition != null && closedObjectIds != null && closedObjectIds.Length < objectIds.Length)
            {
                context.ScheduleActivity(CompletionCondition, OnConditionCompleted);
            }
        }

        private void OnConditionCompleted(NativeActivityContext context, ActivityInstance completedInstance, bool result)
        {
            // The non-short-circuit & evaluates both operands, but the result equals that of &&.
            if (!context.IsCancellationRequested & result)
            {
                // Removing the remaining bookmarks lets the activity complete. The service call is
                // given the workflow instance ID, not individual bookmark IDs.
                context.RemoveAllBookmarks();
                IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();

                using (extensionExecutor.CreateContextScope(context))
                {
                    extensionExecutor.Execute<IWorkflowBookmarkService>(svc => svc.TerminateInstanceOpenBookmarks(context.WorkflowInstanceId));
                }
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            var outProp = GetType().GetProperty("ClosedActivityIds");

            // Variable checks run only when the output is bound to an expression.
            if (ClosedActivityIds != null && ClosedActivityIds.Expression != null)
                CheckVareables(metadata, outProp, ClosedActivityIds, ClosedActivityIds.Expression);

            // Registering the variable ties it to this activity's instance, which Get and Set in
            // Execute and OnReadComplete depend on.
            metadata.AddImplementationVariable(_objectIds);
        }


    }
}
