using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.Common;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Activities.Common;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Creates a WF bookmark for an other external component or for an other workflow.
    /// The ID of workflow instance will be added to the Child Workflow Id list of the object
    /// Summary and Description will be displayed on the Portal
    /// </summary>
    /// <userdoc>
    /// <img src="./Activities_samples.CreateBookmark_files/create_bookmark.png" />
    /// 
    /// The Create WF Bookmark activity create a bookmark to some other external component or to some other workflow.
    /// The ID of workflow instance will be added to the Child Workflow Id list of the object.
    /// Summary and Description will be displayed on the Portal. Bookmark ID will be associated with current workflow instance.
    /// This activity don't calls any persisting. You must FlushContext after this activity, it will enlare there are no any changes in SPE context between Create and Complete Workflow activities
    /// Sample:
    /// ![complete external workflow sample](./complete_bookmark.png)
    /// This workflow sample depicts LDAP functionality:
    /// 
    /// The first two activities are called from the Portal when the user clicks on the button:
    /// - create service ticket for LDAP User Repository request
    /// - set attributes for your request (login, domain name, roles of new LDAP user etc)
    /// 
    /// ![login.png]('login.png')
    /// 
    /// The third activity "create bookmark" create bookmark and wait when external component (LDAPManagement if it installed) call the fourth activity with the external ticket is ready.
    /// This example used for handling of requests for external systems.
    /// There are examples of usage in LdapService/sample_manual/LdapServiceTicketExternal_ManualUsageOfSPE.cs 
    /// and LdapService/sample_manual/LdapApproval_ManualUsageOfSPE.cs
    /// </userdoc>
    public class CreateBookmark : ObjectReferenceActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateBookmark"/> class.
        /// </summary>
        public CreateBookmark()
        {
            DisplayName = "Create WF Bookmark";
        }


        /// <summary>
        /// Summary which will be displayed on the Portal. It must be not null
        /// </summary>
        [RequiredArgument]
        [Category("Properties")]
        public ResourceDescriptor Summary { get; set; }


        /// <summary>
        /// Description which will be displayed on the Portal
        /// </summary>
        [Category("Properties")]
        public ResourceDescriptor Description { get; set; }


        /// <summary>
        /// External object identifier.
        /// It must be not null
        /// </summary>
        [RequiredArgument]
        [DisplayName("External Object Identifier")]
        [Category("Properties")]
        public ObjectReference ExternalObjectId { get; set; }


        /// <summary>
        /// External object schema (CI) type
        /// </summary>
        [DisplayName("External Object CI Type")]
        [Category("Properties")]
        public string SchemaType { get; set; }


        /// <summary>
        /// Key of the activity (optional). It must be unique within the Bookmark table
        /// </summary>
        [DisplayName("Bookmark Key")]
        [Category("Properties")]
        public InArgument<Guid> Key { get; set; }


        /// <summary>
        /// Activity Bookmark ID
        /// </summary>
        [DisplayName("Bookmark ID")]
        [Category("Output")]
        public OutArgument<Guid> BookmarkId { get; set; }


        /// <summary>
        /// Resumed data containing the OperationResult. See the result palette in the Akis Designer.
        /// </summary>
        [DisplayName("Resumed Data")]
        [Category("Output")]
        public OutArgument<object> ResumedData { get; set; }


        /// <summary>
        /// Not used
        /// </summary>
        [DisplayName("External System URL")]
        [Category("Output")]
        public InArgument<string> ExternalSystemUrl { get; set; }


        /// <summary>
        /// Required for context.CreateBookmark below; the workflow stays idle until an outside
        /// system resumes it.
        /// </summary>
        protected override bool CanInduceIdle => true;


        /// <summary>
        /// Executes the activity.
        /// </summary>
        /// <param name="context">The context.</param>
        protected override void Execute(NativeActivityContext context)
        {
            // Never read below; the service bookmark uses the scope's ProcessId instead.
            Guid processId = context.WorkflowInstanceId;

            // A dynamic reference without a result schema object cannot resolve to an ID, so it is
            // rejected along with null.
            if (ExternalObjectId == null || ExternalObjectId is DynamicObjectReference && ((DynamicObjectReference)ExternalObjectId).ResultSchemaObject == null)
            {
                throw new WorkflowActivityRuntimeException("Create Bookmark activity is misconfigured. External Object Identifier is mandatory");
            }

            if (ExternalObjectId.ResultSchemaObject != null)
            {
                // Forces the schema object to be treated as an object reference before resolving.
                // This changes the configured reference itself, so it stays changed for later runs
                // of the same activity.
                ExternalObjectId.ResultSchemaObject.SchemaObjectType = SchemaObjectType.Object;
            }

            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            using (var ctx = ext.CreateContextScope(context))
            {
                // An unset Key gives Guid.Empty; a non-empty key must be unique across bookmarks.
                Guid key = Key.Get(context);
                Guid objId = processor.GetSingleObjectId(ExternalObjectId);
                // No persistence happens here, so the context must be flushed after this activity
                // for the bookmark to become visible to outside systems.
                Guid bookmarkId = ext.Execute<IWorkflowBookmarkService, Guid>(
                    svc =>
                    svc.CreateBookmark(new CreateWorkflowBookmarkInfo
                    {
                        Summary = processor.GenerateStringFromResourceDescriptor(Summary, "Summary", true),
                        Description = processor.GenerateStringFromResourceDescriptor(Description, "Description", false),
                        WorkflowProcessInstanceId = ctx.Extention.ProcessId,
                        ExternalObjectId = objId,
                        SchemaType = SchemaType,
                        ExternalSystemUrl = ExternalSystemUrl.Get(context),
                        Key = key
                    }));

                // Register failuire wit ethe error message
                if (bookmarkId == Guid.Empty)
                {
                    // The service returns Guid.Empty when the external object does not exist; this
                    // throws before any runtime bookmark is made.
                    throw new ArgumentException($"External object '{objId}' doesn't exist .");
                }

                // BookmarkId is set before the runtime bookmark is created so that OnReadComplete
                // can read it back; it is the only source of the ID there.
                BookmarkId.Set(context, bookmarkId);

                // The runtime bookmark name is the service bookmark Guid, so outside components
                // resume it with the ID they were given.
                context.CreateBookmark(bookmarkId.ToString(), OnReadComplete);
            }
        }


        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // A null resume value leaves ResumedData unset rather than clearing it.
            if (value != null)
            {
                ResumedData.Set(context, value);
            }

            var bookmarkId = BookmarkId.Get(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            using (ext.CreateContextScope(context))
            {
                // Finalises the service bookmark once it resumes; a resume with no value is
                // finalised too.
                ext.Execute<IWorkflowBookmarkService>(svc => svc.FinaliseBookmarkResuming(bookmarkId));
            }
        }
    }
}
