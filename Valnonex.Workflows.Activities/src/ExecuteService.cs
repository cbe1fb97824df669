/*
 * Runs a configured service reference with named parameters. CacheMetadata turns each non-null
 * entry of the Parameters dictionary into a runtime argument named by its key, and Execute later
 * reads those same entries back with Get. Execute resolves the Service reference to one id, opens
 * a workflow context scope, builds a name-to-value dictionary and calls ExecuteServiceOperation
 * before the scope is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Activities;

using Valnonex.Workflows.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Contracts.ServiceManagement;

using Valnonex.ServiceRepository.Contracts;
using ObjectReference = Valnonex.Workflows.Activities.Common.Data.ObjectReference;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Resolves the service id and requires the workflow context extension. The service call itself
    /// goes to ExecuteServiceOperation, which derived classes override.
    /// </summary>
    public class ExecuteService : ObjectReferenceActivity
    {
        /// <summary>
        /// Stays null until the Parameters getter first runs, so derived code reading this field
        /// directly can still see null.
        /// </summary>
        protected Dictionary<string, Argument> _parameters;

        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("Service")]
        public ObjectReference Service { get; set; }

        [Browsable(true)]
        [Category("Parameters")]
        public IDictionary<string, Argument> Parameters
        {
            get
            {
                // Created on first access, so Parameters is never null.
                return this._parameters ?? (this._parameters = new Dictionary<string, System.Activities.Argument>());
            }
        }

        protected override bool CanInduceIdle
        {
            get { return true; }
        }

        [DisplayName("Is Failed")]
        [Category("Output")]
        public OutArgument<Boolean> IsFailed { get; set; }

        [DisplayName("Error Message")]
        [Category("Output")]
        public OutArgument<String> ErrorMessage { get; set; }

        [Category("Properties")]
        [DisplayName("Ignore Failure")]
        public bool IgnoreFailure { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = this.CreateObjectReferenceProcessor(context);
            // The id is resolved before the scope opens, so a failure here occurs before the
            // extension check.
            var serviceId = processor.GetSingleObjectId(this.Service);

            IExtensionExecutor extentionExecutor = context.GetExtension<IExtensionExecutor>();
            using (IWorkflowContextScope scope = extentionExecutor.CreateContextScope(context))
            {
                var contextExtension = context.GetExtension<IWorkflowContextExtention>();

                // A missing extension stops the activity before any parameter is evaluated or the
                // operation is called.
                if (contextExtension == null)
                {
                    throw new InvalidOperationException("Unable to get workflow name. Activity requires extension WorkflowContextExtension");
                }

                // The configured parameters are evaluated and passed by name.
                var parameters = new Dictionary<String, Object>();
                foreach (var parameter in this.Parameters)
                {
                    // A null Argument still adds its key with a null value, so the operation sees
                    // every configured name. A non-null one is read through the binding made in
                    // CacheMetadata.
                    parameters.Add(parameter.Key, parameter.Value == null ? null : parameter.Value.Get(context));
                }
                this.ExecuteServiceOperation(serviceId, parameters);
            }
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            foreach (var parameter in this.Parameters)
            {
                // Null entries get no runtime argument, which is why Execute checks for null
                // instead of calling Get.
                if (parameter.Value == null)
                {
                    continue;
                }
                // The runtime argument takes the dictionary key as its name and keeps the
                // argument's own type and direction. Bind and AddArgument declare it to the
                // runtime so that Get in Execute can resolve its value.
                var runtimeArgument = new RuntimeArgument(parameter.Key, parameter.Value.ArgumentType, parameter.Value.Direction);
                metadata.Bind(parameter.Value, runtimeArgument);
                metadata.AddArgument(runtimeArgument);
            }
        }

        /// <summary>
        /// Empty in this class, so the activity only validates its inputs.
        /// </summary>
        protected virtual void ExecuteServiceOperation(Guid serviceId, Dictionary<String, Object> parameters)
        {
        }
    }
}
