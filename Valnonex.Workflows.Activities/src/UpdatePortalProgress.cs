using System;
using System.Activities;
using System.ComponentModel;
using Valnonex.ServiceRepository.Contracts.ServiceContracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using Valnonex.Workflows.Activities.Common.ActivityInterfaces;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Class UpdatePortalProgress.
    /// </summary>
    /// <userdoc>
    /// The Update Visual Progress activity can be used to update the progress visually displayed in the regular service request detail for the end-user. The default towards a visual progress is to use two activities, first one for when a process step starts and a second most likely at the end to display the new visual state. With the Update Visual Progress a workflow can define just one activity and display a text and updated progress in one activity. 
    /// The state will be shown in the Portal under the detail attributes of services when displaying the details of the assigned services.
    /// </userdoc>
    [DisplayName("Update Visual Progress")]
    public class UpdatePortalProgress : ObjectReferenceActivity, IUpdatePortalProgressActitvity
    {
        /// <summary>
        /// Gets or sets the process step on the portal which will be highlighted.
        /// </summary>
        /// <value>The process step on the Portal.</value>
        [DisplayName("Visual Progress")]
        [Category("Properties")]
        public InArgument<VisualizationStep> ProcessStep { get; set; }


        /// <summary>
        /// Gets or sets the name of the progress step on portal.
        /// </summary>
        /// <value>The name.</value>
        [Category("Properties")]
        public ResourceDescriptor Name { get; set; }


        /// <summary>
        /// Gets or sets the summary.
        /// </summary>
        [Category("Properties")]
        public ResourceDescriptor Summary { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePortalProgress"/> class.
        /// </summary>
        public UpdatePortalProgress()
        {
            DisplayName = "Update Visual Progress";
        }


        /// <summary>
        /// When implemented in a derived class, performs the execution of the activity.
        /// </summary>
        /// <param name="context">The execution context under which the activity executes.</param>
        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);

            IExtensionExecutor executer = context.GetExtension<IExtensionExecutor>();
            // The scope supplies ctx.Extention.ProcessId, so the record can only be built inside
            // it.
            using (IWorkflowContextScope ctx = executer.CreateContextScope(context))
            {
                // ProcessStep is not a required argument; if it evaluates to null, reading step.Id
                // below throws.
                VisualizationStep step = ProcessStep.Get(context);

                // A single start record carries both the text and the highlighted step, so one
                // activity can replace a start and end pair.
                ProcessStepStartRecord record = new ProcessStepStartRecord()
                                                    {
                                                        ProcessId = ctx.Extention.ProcessId,
                                                        Name = processor.GenerateStringFromResourceDescriptor(Name, "Name", true),
                                                        Summary = processor.GenerateStringFromResourceDescriptor(Summary, "Summary", true),
                                                        EventTime = DateTime.UtcNow,
                                                        VisualStep = step.Id
                                                    };

                executer.Execute<IProcessTrackingService>(svc => svc.ProcessStepStart(record));
            }
        }
    }
}
