/*
 * Applies the configured attribute data to each referenced object of SchemaType, using one
 * database transaction per object, and outputs the IDs that were updated. It skips with a warning
 * when there is no configuration or no resolved ID. Otherwise each object is loaded for update,
 * checked, changed through DataObjectOperation and completed before the next one starts.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using Valnonex.Workflows.Contracts;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data.ManageObjects;
using Valnonex.ServiceRepository.Contracts.Components;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;

namespace Valnonex.Workflows.Activities
{


    [DisplayName("Update Objects")]
    public sealed class UpdateObject : DataObject
    {
        [Category("Input")]
        [DisplayName("Object IDs")]
        [RequiredArgument]
        public List<ObjectReference> ObjectReferences { get; set; }

        [Category("Output")]
        [DisplayName("Updated Object IDs")]
        public OutArgument<IEnumerable<Guid>> UpdatedObjectIDs { get; set; }

        public UpdateObject() : base()
        {
            this.DisplayName = "Update Objects";
        }

        protected override void Execute(NativeActivityContext context)
        {
            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();

            using (IWorkflowContextScope scope = extentionExecutor.CreateContextScope(context))
            {
                if (this.ObjectConfiguration == null || this.ObjectConfiguration.Fragments == null || this.ObjectConfiguration.Fragments.Count == 0)
                {
                    LogManager.Log.Warning("Update Object activity in Workflow Instance {0} skipped as Data is not configured", scope.Extention.ProcessId);
                    return;
                }

                ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);

                Guid[] objectIds = processor.GetReferencedObjectIds(this.ObjectReferences);
                // Both skips return before UpdatedObjectIDs is set.
                if (!objectIds.Any())
                {
                    LogManager.Log.Warning("UpdateObject activity in Workflow Instance {0} skipped as no Object IDs are seleted", scope.Extention.ProcessId);
                    return;
                }

                IDbProvider dbProvider = extentionExecutor.Get<IDbProvider>();

                var updatedIds = new List<Guid>();

                foreach (Guid objectId in objectIds)
                {
                    using (IDbTransactionScope dbTransaction = dbProvider.GetTransactionScope())
                    {
                        var dbObject = dbProvider.GetSpsObjectForUpdate(this.SchemaType, objectId);
                        // An empty ID from the load means no object was found for SchemaType.
                        // Throwing here ends the whole activity without setting UpdatedObjectIDs,
                        // though objects handled in earlier iterations already had their
                        // transactions completed.
                        if (dbObject.ID == Guid.Empty)
                        {
                            throw new WorkflowActivityRuntimeException(String.Format("Error happened due to invalid ObjectId '{0}' specified for {1}", objectId, this.SchemaType));
                        }

                        DataObjectOperation dataObject = new DataObjectOperation(processor);
                        dataObject.UpdateObject(this.ObjectConfiguration, dbObject);

                        // Complete is reached only after the update returns, so a failed update
                        // leaves this object's scope uncompleted when it is disposed.
                        dbTransaction.Complete();
                    }

                    // The ID is recorded only after its transaction scope is disposed, so the
                    // output lists just the objects that got through Complete.
                    updatedIds.Add(objectId);
                }

                this.UpdatedObjectIDs.Set(context, updatedIds);
            }
        }
    }
}
