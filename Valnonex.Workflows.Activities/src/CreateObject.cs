/*
 * Creates one object of the configured schema type inside a workflow context scope, writes its new
 * ID to the ObjectID output and records it as a child object reference of the workflow.
 * DataObjectOperation builds the object from ObjectConfiguration through a processor tied to the
 * current activity context. The schema reader turns SchemaType into the type ID used for the
 * reference.
 */
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Workflows.Contracts;

using System;
using System.ComponentModel;
using System.Activities;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Create Object")]
    public sealed class CreateObject : DataObject
    {
        [Category("Output")]
        [DisplayName("Object ID")]
        public OutArgument<Guid> ObjectID { get; set; }


        public CreateObject() : base()
        {
            this.DisplayName = "Create Object";
        }

        protected override void Execute(NativeActivityContext context)
        {
            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();

            using (IWorkflowContextScope scope = extentionExecutor.CreateContextScope(context))
            {
                // With no configuration or no fragments there is nothing to write, so the activity
                // logs a warning and returns without creating an object or setting ObjectID.
                if (this.ObjectConfiguration == null || this.ObjectConfiguration.Fragments == null || this.ObjectConfiguration.Fragments.Count == 0)
                {
                    LogManager.Log.Warning("CreateObject activity in Workflow Instance {0} skipped as Data is not configured", scope.Extention.ProcessId);
                    return;
                }

                ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

                DataObjectOperation dataObject = new DataObjectOperation(processor);
                var createdObjectId = dataObject.CreateObject(this.SchemaType, this.ObjectConfiguration);

                this.ObjectID.Set(context, createdObjectId);
                this.AddChildObjectReference(context,
                        new Guid[] { createdObjectId },
                        extentionExecutor.Get<Valnonex.Contracts.Platform.Data.ISchemaReaderProvider>().TypeGetIdFromName(this.SchemaType),
                        true);

            }
        }
    }
}
