/*
 * Updates fragments of data objects described by a data definition and returns the affected
 * fragment IDs. Inside a workflow context scope it first checks that fragments are configured. It
 * then passes the definition and configuration to a DataObjectOperation built on the activity's
 * ObjectReferenceProcessor, and writes the resulting IDs to FragmentIDs.
 */
using Valnonex.Contracts.Platform.Data;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Data.ManageObjects;
using Valnonex.Workflows.Contracts;
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Update Fragments")]
    public class UpdateFragmentsActivity : ObjectReferenceActivity
    {
        [RequiredArgument]
        [Category("Input")]
        [DisplayName("Fragment Data Definition")]
        public string DataDefinition { get; set; }

        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("Configure Fragments")]
        public UpdateFragments ConfigureFragments { get; set; }

        [Category("Output")]
        [DisplayName("Fragment IDs")]
        public OutArgument<IEnumerable<Guid>> FragmentIDs { get; set; }

        public UpdateFragmentsActivity()
        {
            DisplayName = "Update Fragments";
        }

        protected override void Execute(NativeActivityContext context)
        {
            var extensionExecutor = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope ctx = extensionExecutor.CreateContextScope(context))
            {
                // A missing configuration only logs a warning with the process ID and leaves
                // FragmentIDs unset, so the workflow carries on.
                if (null == ConfigureFragments)
                {
                    LogManager.Log.Warning("UpdateFragments activity in Workflow Instance {0} skipped as Update Fragments is not configured", ctx.Extention.ProcessId);
                    return;
                }

                // The processor is created only after the check, so a skipped run resolves
                // nothing.
                ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
                DataObjectOperation dataObjectOperation = new DataObjectOperation(processor);
                var fragmentIDs = dataObjectOperation.UpdateFragments(DataDefinition, ConfigureFragments);
                FragmentIDs.Set(context, fragmentIDs);
            }
        }
    }
}
