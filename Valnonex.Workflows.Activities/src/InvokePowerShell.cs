#region

using System.Activities;
using System.Activities.Expressions;
using System.Activities.Statements;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation;
using Valnonex.Workflows.Activities.PowerShell;

#endregion

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    ///     A PowerShell script executing step.
    /// </summary>
    [DisplayName("Invoke PowerShell")]
    public sealed class InvokePowerShell<TResult> : Activity
    {
        // Fields
        private Dictionary<string, InArgument> _parameters;
        private readonly Dictionary<string, InArgument> _childParameters;
        private Dictionary<string, Argument> _variables;
        private readonly Dictionary<string, Argument> _childVariables;

        public InvokePowerShell()
        {
            DisplayName = "Invoke PowerShell";

            _childParameters = new Dictionary<string, InArgument>();
            _childVariables = new Dictionary<string, Argument>();

            Implementation = CreateBody;
        }

        // Properties

        /// <summary>
        ///     Parameters of PowerShell script.
        /// </summary>
        [Category("Properties")]
        [Browsable(true)]
        public IDictionary<string, InArgument> Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new Dictionary<string, InArgument>();
                }
                return _parameters;
            }
        }

        /// <summary>
        ///     Variables of PowerShell script.
        /// </summary>
        [Category("Properties")]
        [Browsable(true)]
        public IDictionary<string, Argument> Variables
        {
            get
            {
                if (_variables == null)
                {
                    _variables = new Dictionary<string, Argument>();
                }
                return _variables;
            }
        }

        /// <summary>
        ///     Expression that allows to set an input of executing the PowerShell script.
        /// </summary>
        [Category("Properties")]
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<IEnumerable> Input { get; set; }

        /// <summary>
        ///     PowerShell script that will be executed as a part of activity.
        /// </summary>
        [Category("Properties")]
        [DefaultValue(null)]
        [RequiredArgument]
        public string Script { get; set; }

        /// <summary>
        ///     Expression that allows to read a collection of error records with regard to the current invocation of PowerShell.
        /// </summary>
        [Category("Output")]
        [DefaultValue(null)]
        [Browsable(false)]
        public OutArgument<Collection<ErrorRecord>> Errors { get; set; }

        /// <summary>
        ///     Pipeline output.
        /// </summary>
        [Category("Output")]
        [DefaultValue(null)]
        public OutArgument<Collection<TResult>> Result { get; set; }

        /// <summary>
        ///     Gets or sets a value that indicates whether to force the activity to persist the workflow state before execution.
        ///     Set it for long running PS script
        /// </summary>
        [Category("Properties")]
        [Description("Gets or sets a value that indicates whether to force the activity to persist the workflow state before execution. Set it for long running PS script")]
        [DefaultValue(false)]
        public bool Persist { get; set; }

        /// <summary>
        ///     Gets or sets value that indicates whether to run script on AppServer or not
        /// </summary>
        [Category("Properties")]
        [Description("Gets or sets a value that indicates whether to force the activity to run on Application Server or not")]
        [DefaultValue(false)]
        [DisplayName("Run on Application Server")]
        public bool RunOnAppServer { get; set; }

        // Methods
        protected override void CacheMetadata(ActivityMetadata metadata)
        {
            InvokePowerShellHelper.CacheMetadataHelper(metadata, Input, Errors, Script, DisplayName);
            // Copies the public parameter and variable arguments into the child dictionaries that
            // the inner ExecutePowerShell step receives.
            InvokePowerShellHelper.CacheParameters(metadata, Parameters, _childParameters);
            InvokePowerShellHelper.CacheVariables(metadata, Variables, _childVariables);

            // Result is registered by hand with the generic collection type, so the runtime
            // argument matches TResult.
            var resultArgument = new RuntimeArgument("Result", typeof(Collection<TResult>), ArgumentDirection.Out, false);
            metadata.Bind(Result, resultArgument);
            metadata.AddArgument(resultArgument);
        }

        /// <summary>
        /// Builds the inner activity tree from the property values at the time the implementation
        /// is created, so later changes to Script, Persist or RunOnAppServer need the body to be
        /// rebuilt.
        /// </summary>
        private Activity CreateBody()
        {
            // Errors and Input are passed by argument name, so they resolve to this activity's
            // runtime arguments called "Errors" and "Input".
            var execute = new ExecutePowerShell<TResult>
            {
                Script = Script,
                Parameters = _childParameters,
                Variables = _childVariables,
                Errors =
                    new ArgumentReference<Collection<ErrorRecord>>
                    {
                        ArgumentName = "Errors"
                    },
                Input = new ArgumentValue<IEnumerable>
                {
                    ArgumentName = "Input"
                },
                RunOnAppServer = RunOnAppServer
            };

            // Pipeline output is wired only when a Result expression is bound; otherwise the
            // output is not captured.
            if (Result?.Expression != null)
            {
                execute.PipelineOutput = new ArgumentReference<Collection<TResult>>
                {
                    ArgumentName = "Result"
                };
            }

            // The script runs inside a no-persist scope so the workflow cannot be persisted while
            // the script is running.
            var noPersistScope = new NoPersistScope
            {
                Body = execute,
            };

            // With Persist set, the workflow state is saved first, so a long script starts from a
            // stored point; otherwise only the no-persist scope runs.
            return Persist ?
                new Sequence
                {
                    Activities =
                    {
                        new Persist{ DisplayName = "Persist PS" },
                        noPersistScope
                    }

                }
                 : noPersistScope as Activity;
        }
    }
}
