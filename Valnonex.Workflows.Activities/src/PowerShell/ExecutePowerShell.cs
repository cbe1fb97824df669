/*
 * Runs a PowerShell script through the host's extension executor and maps the results back onto
 * workflow arguments. CacheMetadata declares the Parameters and Variables entries as runtime
 * arguments so that their values can be read and written at run time. BeginExecute copies those
 * values into an InvokePowerShell request and starts a WebApiInvokerAsyncResult. EndExecute first
 * records the error records, throws if the run failed, and otherwise converts the pipeline output
 * and writes back the changed variables.
 */
using System;
using System.Activities;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using Valnonex.ServiceRepository.Contracts.Components.PowerShell;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities.PowerShell
{
    /// <summary>
    /// Inner step of Invoke PowerShell: runs the script through the PowerShell manager service and
    /// hands back its output, error records and variables. A failure of the run is thrown as
    /// <see cref="PowerShellExecutionException"/>; error records alone are only returned.
    /// </summary>
    public sealed class ExecutePowerShell<TResult> : AsyncCodeActivity
    {
        public string Script { get; set; }

        public Dictionary<string, InArgument> Parameters { get; set; }

        public Dictionary<string, Argument> Variables { get; set; }

        public InArgument<IEnumerable> Input { get; set; }

        public OutArgument<Collection<ErrorRecord>> Errors { get; set; }

        public OutArgument<Collection<TResult>> PipelineOutput { get; set; }

        public bool RunOnAppServer { get; set; }

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Null dictionaries count as empty. Parameters are widened to Argument so that both
            // sets go through one loop, and each entry becomes a runtime argument with its key as
            // the name and its own type and direction.
            foreach (var argument in (Parameters ?? new Dictionary<string, InArgument>()).Select(p => new KeyValuePair<string, Argument>(p.Key, p.Value))
                .Concat(Variables ?? new Dictionary<string, Argument>()))
            {
                var runtimeArgument = new RuntimeArgument(argument.Key, argument.Value.ArgumentType, argument.Value.Direction);
                metadata.Bind(argument.Value, runtimeArgument);
                metadata.AddArgument(runtimeArgument);
            }
        }

        protected override IAsyncResult BeginExecute(AsyncCodeActivityContext context, AsyncCallback callback, object state)
        {
            var request = new InvokePowerShell
            {
                Script = Script,
                Parameters = XmlSerializedValue.SerializeValuesDictionary(
                    (Parameters ?? new Dictionary<string, InArgument>()).ToDictionary(p => p.Key, p => p.Value.Get(context))),
                // Out variables start unset; In and InOut variables carry their current value.
                Variables = XmlSerializedValue.SerializeValuesDictionary(
                    (Variables ?? new Dictionary<string, Argument>()).ToDictionary(v => v.Key, v => v.Value.Direction == ArgumentDirection.Out ? null : v.Value.Get(context))),
                Input = Input.Get(context)
            };

            var executor = context.GetExtension<IExtensionExecutor>();
            // The context scope lives only while the async result is constructed and is disposed
            // before BeginExecute returns.
            using (executor.CreateContextScope(context))
            {
                return new WebApiInvokerAsyncResult(executor, request, callback, state);
            }
        }

        protected override void EndExecute(AsyncCodeActivityContext context, IAsyncResult result)
        {
            // The workflow runtime hands back the IAsyncResult that BeginExecute returned, and
            // here it is read as BasePowerShellAsyncResult.
            var powerShellResult = (BasePowerShellAsyncResult)result;
            // Errors is set before the failure check, so error records are written even for a
            // failed run, and the thrown exception carries them too.
            Errors.Set(context, powerShellResult.ErrorRecords);
            if (powerShellResult.Exception != null)
            {
                throw new PowerShellExecutionException(powerShellResult.Exception, powerShellResult.ErrorRecords);
            }

            // If there is no result or no output, PipelineOutput stays unset. Each item goes
            // through LanguagePrimitives.ConvertTo, which throws when an item cannot be turned
            // into TResult.
            var output = powerShellResult.PowerShellResult?.PipelineOutput;
            if (PipelineOutput != null && output != null)
            {
                PipelineOutput.Set(context, new Collection<TResult>(output.Select(item => LanguagePrimitives.ConvertTo<TResult>(item)).ToList()));
            }

            var variables = XmlSerializedValue.DeserializeValuesDictionary(powerShellResult.PowerShellResult?.Variables);
            if (variables != null && Variables != null)
            {
                // Only Out and InOut variables that the run returned are written back, so In
                // variables and names missing from the result keep their values. Each value is
                // converted to the argument's type; for example, a returned "5" for an Int32
                // variable becomes 5.
                foreach (var variable in Variables.Where(v => v.Value.Direction != ArgumentDirection.In && variables.ContainsKey(v.Key)))
                {
                    variable.Value.Set(context, LanguagePrimitives.ConvertTo(variables[variable.Key], variable.Value.ArgumentType));
                }
            }
        }
    }
}
