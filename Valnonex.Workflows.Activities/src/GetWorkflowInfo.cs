/*
 * Exposes the running workflow's instance ID, component name and process ID as outputs. The name
 * and process ID come from the workflow context extension, and the instance ID comes from the
 * activity context itself.
 */
using System;
using System.ComponentModel;
using System.Activities;
using Valnonex.Workflows.Contracts;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Get Workflow Information")]
    public sealed class GetWorkflowInfo : CodeActivity
    {
        public GetWorkflowInfo()
        {
            this.DisplayName = "Get Workflow Information";
        }

        [Category("Output")]
        [DisplayName("Workflow Instance Identifier")]
        public OutArgument<Guid> InstanceId { get; set; }

        [Category("Output")]
        [DisplayName("Workflow name")]
        public OutArgument<String> WorkflowName { get; set; }

        [Category("Output")]
        [DisplayName("Process Identifier")]
        public OutArgument<Guid> ProcessId { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            IWorkflowContextExtention contextExtension = context.GetExtension<IWorkflowContextExtention>();
            // Without the extension neither the name nor the process ID is available, so the
            // activity fails before setting any output.
            if (contextExtension == null)
            {
                throw new InvalidOperationException("Unable to retrieve workflow name");
            }

            context.SetValue(WorkflowName, contextExtension.ComponentDescriptor.Name);
            context.SetValue(InstanceId, context.WorkflowInstanceId);
            context.SetValue(ProcessId, contextExtension.ProcessId);
        }
    }
}
