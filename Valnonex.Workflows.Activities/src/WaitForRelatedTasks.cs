/*
 * Holds a workflow until the tasks linked to a given activity object, optionally limited to some
 * task types, are finished. Execute looks for matching tasks that are not in the succeeded state
 * and have no bookmark record for this process yet. For each one it registers a bookmark with the
 * bookmark service and creates a workflow bookmark named after the returned ID. Each resume
 * finalises its bookmark and runs the same search again. When a pass finds nothing to wait on, the
 * full list of related task IDs is written to TaskIDs.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Extensions;
using Valnonex.Workflows.Contracts;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;
using System.Activities.Statements;

namespace Valnonex.Workflows.Activities
{
    [Description("An activity that makes sure that all tasks of one type has been closed before the workflow will proceed with next step.")]
    public sealed class WaitForRelatedTasks : ObjectReferenceActivity
    {

        /// <summary>
        /// Resolved to a single object ID; an empty ID makes the activity finish at once without
        /// setting TaskIDs.
        /// </summary>
        [Category("Input")]
        [DisplayName("Activity")]
        [RequiredArgument]
        public ObjectReference Activity { get; set; }

        /// <summary>
        /// Optional: when empty, every related task counts; otherwise the pickup values restrict
        /// TaskType through an IN condition.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Type of Tasks")]
        public List<PickupReference> TypeOfTasks { get; set; }

        /// <summary>
        /// Written only in a pass that creates no new bookmark; it lists all related tasks of the
        /// chosen types, in any state.
        /// </summary>
        [Category("Output")]
        [DisplayName("Task IDs")]
        [Description("List of Task Object IDs with defined Type related to the Activity")]
        public OutArgument<Guid[]> TaskIDs { get; set; }

        public WaitForRelatedTasks()
        {
            DisplayName = "Wait for Related Tasks";
        }

        /// <summary>
        /// Execute may leave bookmarks open, and returning true lets the workflow go idle until
        /// they are resumed.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            IExtensionExecutor executor = context.GetExtension<IExtensionExecutor>();

            using (IWorkflowContextScope scope = executor.CreateContextScope(context))
            {
                // The scope supplies the process ID, which is used both in the bookmark records
                // and in the query that skips tasks already bookmarked; the returned flag is
                // ignored.
                CreateBookmarksForRelatedTasks(context, scope.Extention.ProcessId);
            }
        }

        private bool CreateBookmarksForRelatedTasks(NativeActivityContext context, Guid processId)
        {
            ObjectReferenceProcessor referenceProcessor = CreateObjectReferenceProcessor(context);
            Guid activityObjectId = referenceProcessor.GetSingleObjectId(Activity);

            bool result = false;
            IDataReaderProvider dataReader = context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();
            if (activityObjectId != Guid.Empty)
            {
                string criteria = string.Format("ConfigurationItems.[Expression-ObjectID] = '{0}'", activityObjectId);
                if (TypeOfTasks != null && TypeOfTasks.Any())
                {
                    var values = referenceProcessor.GetMultiplePickupValues(TypeOfTasks);
                    criteria = criteria + " AND " + AsqlHelper.BuildInCondition("TaskType", values);
                }

                // Besides the base criteria, this skips tasks that already have a bookmark record
                // for this process with the task as external object, and tasks whose state equals
                // ENDED_SUCCEDED.
                DataRow[] rows = dataReader.GetDataList("SPSActivityClassBase",
                    "[Expression-ObjectID] AS ObjId",
                    criteria + string.Format(" AND NOT EXISTS(SUBQUERY(PLSLWorkflowBookmarkClassBase AS WB, WB.ID, WB.[Expression-ObjectID] = '{0}' AND WB.ExternalObjectId = base.[Expression-ObjectID])) AND T(SPSCommonClassBase).State <> {1}", processId, (int)(ActivityState.ENDED_SUCCEDED)));
                foreach (DataRow itemRow in rows)
                {
                    //3. Create Bookmark for all Tasks which are not Completed
                    result = true;
                    Guid bookmarkId = Guid.Empty;
                    // The service records the bookmark and returns its ID, which becomes the
                    // workflow bookmark name so that OnReadComplete can find the record again.
                    context.GetExtension<IExtensionExecutor>().Execute<IWorkflowBookmarkService>(
                       svc =>
                       {
                           bookmarkId = svc.CreateBookmark(new CreateWorkflowBookmarkInfo()
                           {
                               Summary = "Wait For Related Tasks Activity",
                               WorkflowProcessInstanceId = processId,
                               ExternalObjectId = (Guid)itemRow["ObjId"]
                           });
                       });

                    // Each open bookmark keeps this activity running; the runtime completes it
                    // only when none remain.
                    context.CreateBookmark(bookmarkId.ToString(), OnReadComplete);
                }

                // Reached only when no bookmark was made: the second query drops the bookmark and
                // state filters. For example, two related tasks that have both succeeded yield an
                // array of two IDs.
                if (!result)
                {
                    rows = dataReader.GetDataList("SPSActivityClassBase",
                        "[Expression-ObjectID] AS ObjId",
                        criteria);
                    Guid[] taskIDs = new Guid[rows.Length];
                    for (int i = 0; i < rows.Length; i++)
                    {
                        taskIDs[i] = (Guid)rows[i]["ObjId"];
                    }
                    TaskIDs.Set(context, taskIDs);
                }
            }

            return result;
        }

        void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // Bookmark names are the service's bookmark IDs as strings; a name that does not parse
            // gives Guid.Empty, and the resume is ignored.
            Guid bookmarkId = ConvertHelper.ParseGuid(bookmark.Name, Guid.Empty);
            if (bookmarkId != Guid.Empty)
            {
                IExtensionExecutor executor = context.GetExtension<IExtensionExecutor>();

                using (IWorkflowContextScope scope = executor.CreateContextScope(context))
                {
                    // Finalising happens before the new search, so this resume is recorded before
                    // the next pass decides what still needs waiting on.
                    executor.Execute<IWorkflowBookmarkService>(svc => svc.FinaliseBookmarkResuming(bookmarkId));
                    CreateBookmarksForRelatedTasks(context, scope.Extention.ProcessId);
                }
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // The variable check runs only when TaskIDs is bound to an expression; CheckVareables
            // is inherited.
            if (TaskIDs != null && TaskIDs.Expression != null)
                CheckVareables(metadata, GetType().GetProperty("TaskIDs"), TaskIDs, TaskIDs.Expression);
        }
    }
}
