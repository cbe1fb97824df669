/*
 * Starts a GDI sequence on an asynchronous service and suspends the workflow on a bookmark until
 * the service reports back. Execute gathers the input path and evaluated parameter values,
 * registers a callback carrying a unique bookmark name and the workflow's identity, calls the
 * service and creates the bookmark. OnReadComplete later receives the service's arguments and
 * turns the ImportResult among them into the Result and ResultDescription outputs. It throws
 * according to ThrowErrorLevel. ParametersState drives a design-time error when parameters still
 * need configuring.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Activities;
using System.Collections.Generic;
using System.Activities.Presentation.PropertyEditing;
using System.Activities.Presentation.Metadata;

using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.ServiceRepository.Contracts;

using talnerex.SPS.Engines.Workers.GDIE;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceModel.Hosting;

namespace Valnonex.Workflows.Activities
{
    public sealed class ExecuteGdieSequence : ObjectReferenceActivity
    {
        public ExecuteGdieSequence() : base()
        {
            this.DisplayName = "Execute GDI Sequence";
            // Configured by default, so a new activity passes the CacheMetadata check below; only
            // Required raises the error.
            this.ParametersState = ParametersState.Configured;
        }

        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("GDI Sequence")]
        public StaticObjectReference Sequence { get; set; }

        [Category("Properties")]
        [DisplayName("Failure Level")]
        public FailureLevel ThrowErrorLevel { get; set; }

        [Category("Properties")]
        [DisplayName("Input File Path")]
        public InArgument<String> Input { get; set; }

        [Category("Properties")]
        public List<ObjectExpressionParameter> Parameters { get; set; }

        [Category("Output")]
        [DisplayName("Result Code")]
        public OutArgument<Int32> Result { get; set; }

        [Category("Output")]
        [DisplayName("Result Description")]
        public OutArgument<String> ResultDescription { get; set; }

        [Browsable(false)]
        public ParametersState ParametersState { get; set; }


        /// <summary>
        /// Sets how strict OnReadComplete is; Never also lets exceptions raised while reading the
        /// result end up in the outputs instead of being thrown.
        /// </summary>
        public enum FailureLevel
        {
            Failed = 0,
            PartialSuccess = 1,
            Never = 2
        }

        /// <summary>
        /// Must be true because Execute creates a bookmark; Workflow Foundation rejects bookmarks
        /// from a NativeActivity that cannot induce idle.
        /// </summary>
        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        protected override void Execute(NativeActivityContext context)
        {
            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope scope = extentionExecutor.CreateContextScope(context))
            {
                String inputPath = context.GetValue<String>(this.Input);

                List<WorkflowArgument> parameters = new List<WorkflowArgument>();
                if (this.Parameters != null)
                {
                    foreach (var p in this.Parameters)
                    {
                        // Each parameter's value is evaluated now, in this context, so the service
                        // receives plain values rather than expressions.
                        parameters.Add(new WorkflowArgument(p.Name, GetParameterValue(p.Name, "Parameters", context)));
                    }
                }

                // A new GUID per execution keeps the bookmark name unique for each run of the
                // activity.
                string bookmark = string.Format("GDIE-{0}", Guid.NewGuid());
                WorkflowActivationCallback callback = new WorkflowActivationCallback()
                {
                    BookmarkName = bookmark,
                    InstanceId = context.WorkflowInstanceId,
                    ProcessId = ObjectReferenceActivity.GetWfProcessId(context),
                    WorkflowName = scope.ComponentDescriptor.Name
                };

                extentionExecutor.Execute<IGdieWorkflowAsyncManager>(
                    svc => svc.ExecuteGdieSequence(this.Sequence.Id, inputPath, parameters.ToArray(), callback));

                // OnReadComplete runs when this bookmark is resumed, receiving the service's
                // result arguments as its value parameter.
                context.CreateBookmark(bookmark, new BookmarkCallback(this.OnReadComplete));
            }
        }

        private void OnReadComplete(NativeActivityContext context, Bookmark bookmark, object value)
        {
            // Stays Unknown when no "ImportResult" argument is present. The name match ignores
            // case, and if several match the last one wins.
            ImportResult importResult = ImportResult.Unknown;
            Int32 resultCode;
            // The resumption value must be an IWorkflowArgument array; the cast sits outside the
            // try, so a value of another type throws whatever ThrowErrorLevel is.
            IWorkflowArgument[] contextData = (IWorkflowArgument[])value;
            string resultDescription;

            try
            {
                foreach (var arg in contextData.Where(arg => String.Compare(arg.Name, "ImportResult", StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    importResult = (ImportResult)arg.Value;
                }

                // Convert.ToInt32 gives the enum's underlying number and ToString gives its member
                // name for the outputs.
                resultCode = Convert.ToInt32(importResult);
                resultDescription = importResult.ToString();
            }
            catch (Exception ex)
            {
                // At level Never the error is kept instead: Result becomes -1 and the description
                // carries the exception message.
                resultCode = -1;
                resultDescription = ex.Message;

                if (ThrowErrorLevel != FailureLevel.Never)
                    throw;
            }

            // For example, with ThrowErrorLevel Failed and a PartialSuccess result nothing is
            // thrown, and Result and ResultDescription are set from PartialSuccess.
            if (ThrowErrorLevel != FailureLevel.Never)
            {
                // Failure throws at the Failed and PartialSuccess levels, while PartialSuccess
                // throws only at the PartialSuccess level. Unknown never throws.
                if (importResult != ImportResult.FullSuccess &&
                    (importResult == ImportResult.Failure ||
                        (importResult == ImportResult.PartialSuccess && ThrowErrorLevel == FailureLevel.PartialSuccess)))
                {
                    throw new WorkflowActivityRuntimeException("Running GDI Sequence finished with status {0}. Please open the 'Import Log File' in Administration area to analyze the causes of the issue. {1}", importResult, resultDescription);
                }
            }

            // Outputs are set only when no exception has left the method.
            context.SetValue(this.Result, resultCode);
            context.SetValue(this.ResultDescription, resultDescription);
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);

            if (this.ParametersState == Common.Data.ParametersState.Required)
            {
                // The error names Parameters by its DisplayName if it has one, else by its
                // property name; here it has none, so the message shows "Parameters".
                PropertyInfo p = this.GetType().GetProperty("Parameters");
                DisplayNameAttribute attribute = p.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
                String propertyName = attribute == null ? p.Name : attribute.DisplayName;
                var error = new System.Activities.Validation.ValidationError(
                    String.Format("Property '{0}' must be configured.", propertyName),
                    isWarning: false,
                    propertyName: propertyName);

                metadata.AddValidationError(error);
            }
        }
    }
}
