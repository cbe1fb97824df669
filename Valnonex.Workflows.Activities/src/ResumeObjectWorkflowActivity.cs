/*
 * Resumes suspended workflows tied to the chosen objects. The references are resolved to object
 * IDs, and for each ID the bookmark service closes the object's related bookmarks, passing the
 * Data string along. All IDs are handled inside one service call made under a workflow context
 * scope.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
// Project dependencies
using Valnonex.ServiceModel.Hosting;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    [Description("Resumes all suspended workflow instances assotiated with the specified Objects")]
    public class ResumeObjectWorkflowActivity : ObjectReferenceActivity
    {
        [Category("Properties")]
        [DisplayName("Objects")]
        [RequiredArgument]
        public List<ObjectReference> Objects { get; set; }

        [Category("Resumed Data")]
        public InArgument<String> Data { get; set; }

        public ResumeObjectWorkflowActivity() : base()
        {
            this.DisplayName = "Resume Object Workflows";
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Logic requires fresh Schema objects as input, e.g Schema Object Type can be null
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            if (Objects != null)
            {
                // Widens each reference's schema object to all schema object types before
                // resolving; this changes the configured references themselves, so the setting
                // stays for later runs too.
                foreach (var objectReference in Objects.Where(objectReference => objectReference.ResultSchemaObject != null))
                {
                    objectReference.ResultSchemaObject.SchemaObjectType = SchemaObjectType.AllSchemaObjects;
                }
            }

            var objectIds = processor.GetMultipleObjectIds(this.Objects);
            // Nothing resolved means no service call, and Data is never read.
            if (objectIds.Length == 0)
                return;

            String resumeData = this.Data.Get(context);

            using (var scope = new WorkflowContextScope(context))
            {
                context.GetExtension<IExtensionExecutor>().Execute<IWorkflowBookmarkService>(
                    svc => 
                    {
                        // IDs are handled one at a time in order; an exception from one call stops
                        // the remaining ones.
                        foreach(var objectId in objectIds)
                        {
                            svc.CloseObjectRelatedBookmarks(objectId, resumeData);
                        }
                    });
            }
        }
    }
}
