/*
 * Workflow activity that asks the change service to create approval tasks for a change, outputs
 * their IDs, and may then wait on a bookmark for the approval outcome. Execute resolves the change
 * and decision makers, calls the service inside a workflow context scope, and registers a bookmark
 * named after the returned bookmark GUID. When the host resumes that bookmark, OnReadComplete
 * reports the resume as finished to the bookmark service and sets Approved from the resumed value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Activities;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities.Approval
{
    [DisplayName("Service Approval")]
    public class ChangeApproval: ObjectReferenceActivity
    {
        public ChangeApproval(): base()
        {
            DisplayName = "Change Approval";
        }
    
        #region Properties

        [OverloadGroup("Decider")]
        [Category("Properties")]
        [DisplayName("Decision Makers")]
        public List<ObjectReference> DecisionMakers { get; set; }

        [OverloadGroup("Decider")]
        [Description("References the multiple User Role objects")]
        [DisplayName("Decision Maker Roles")]
        [Category("Properties")]
        public List<ObjectReference> DecisionMakerRoles { get; set; }

        [RequiredArgument]
        [DisplayName("Change")]
        [Category("Inputs")]
        public InArgument<Guid> Change { get; set; }
        #endregion

        #region OutArguments

        [DisplayName("Approval Task IDs")]
        [Category("Outputs")]
        public OutArgument<Guid[]> ApprovalTaskIds { get; set; }
        #endregion

        [Category("Properties")]
        [DisplayName("Everybody has to decide")]
        public YesNo ApproveAllTasks { get; set; }

        [Category("Outputs")]
        public OutArgument<bool> Approved { get; set; }

        /// <summary>
        /// Must be true because Execute can create a bookmark, and the workflow runtime rejects
        /// bookmarks from activities that cannot go idle.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

            Guid changeId = Change.Get(context);
            // Guid.Empty means the argument was not set or did not resolve, so the activity fails
            // before any service call.
            if (changeId == Guid.Empty)
            {
                throw new WorkflowActivityRuntimeException("ChangeApproval activity failed, because mandatory property 'Change' is not set or cannot be resolved");
            }

            CreateChangeApprovalResult createResult = null;

            IExtensionExecutor extension = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope scope = extension.CreateContextScope(context))
            {
                CreateChangeApprovalInfo info = new CreateChangeApprovalInfo();
                info.ChangeObjectId = changeId;
                // Both lists are resolved with the change ID as context, so references relative to
                // the change can be turned into object IDs.
                info.DecisionMakerRoles = processor.GetMultipleObjectIds(DecisionMakerRoles, new[] { changeId });
                info.DecisionMakers = processor.GetMultipleObjectIds(DecisionMakers, new[] { changeId });
                // The process ID comes from the open scope, which is why the request is built
                // inside the using block.
                info.WorkflowProcessInstanceId = scope.Extention.ProcessId;
                // Any value other than YesNo.Yes, including the default No (0), sends false.
                info.EverbodyMustAgree = ApproveAllTasks == YesNo.Yes;

                createResult = context.GetExtension<IExtensionExecutor>().Execute<IChangeService, CreateChangeApprovalResult>((svc) =>
                {
                    return svc.CreateChangeApprovals(info);
                }
                );
            }

            AddChildObjectReference(context, createResult.ApprovalTaskIds, new Guid("104fb2fd-df2c-e211-d790-8c89a56499ca"), true);
            ApprovalTaskIds.Set(context, createResult.ApprovalTaskIds);

            // With an empty bookmark ID no bookmark is made, so the activity completes at once and
            // Approved is never set.
            if (createResult.WorkflowBookmarkId != Guid.Empty)
            {
                context.CreateBookmark(createResult.WorkflowBookmarkId.ToString(), OnReadComplete);
            }
        }

        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            Guid bookmarkId;
            // The name was built from a Guid in Execute, so it parses; if it did not, bookmarkId
            // would be Guid.Empty.
            Guid.TryParse(bookmark.Name, out bookmarkId);
            IExtensionExecutor extension = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope scope = extension.CreateContextScope(context))
            {
                extension.Execute<ServiceRepository.Contracts.ServiceContracts.IWorkflowBookmarkService>
                    ((svc) => svc.FinaliseBookmarkResuming(bookmarkId));

                if (value is string)
                {
                    // Only the exact string "1" gives true; any other string gives false, and a
                    // non-string value leaves Approved unset.
                    this.Approved.Set(context, (string)value == "1");
                }
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            // The variable check runs only when the output is bound to an expression.
            if (ApprovalTaskIds != null && ApprovalTaskIds.Expression != null)
                this.CheckVareables(metadata, this.GetType().GetProperty("ApprovalTaskIds"), this.ApprovalTaskIds, ApprovalTaskIds.Expression);
        }
    }
}
