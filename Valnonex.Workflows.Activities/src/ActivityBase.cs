/*
 * Resolves named parameter values for native workflow activities from a lazily created dictionary
 * of input arguments. Each key joins the owning property name and the parameter name with an
 * underscore. The static overload holds the lookup itself, so AsyncActivityBase can share it while
 * passing its own dictionary.
 */
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using Valnonex.Workflows.Activities.Common;

namespace Valnonex.Workflows.Activities
{
    public abstract class ActivityBase : NativeActivity
    {
        private IDictionary<string, InArgument> _inArgs;

        [Browsable(false)]
        public IDictionary<string, InArgument> InternalArguments
        {
            // The dictionary is created on first access, so this getter never returns null.
            get { return _inArgs ?? (_inArgs = new Dictionary<string, InArgument>()); }
        }

        protected object GetParameterValue(string paramName, string propertyName, ActivityContext context)
        {
            return GetParameterValue(paramName, propertyName, context, InternalArguments, DisplayName);
        }

        internal static object GetParameterValue(string paramName, string propertyName, ActivityContext context, IDictionary<string, InArgument> internalArgs, string activityDisplayName)
        {
            // For example, property "Parameters" and parameter "Count" give the key
            // "Parameters_Count".
            var fullParamName = $"{propertyName}_{paramName}";

            InArgument inArg;
            if (internalArgs.TryGetValue(fullParamName, out inArg))
            {
                return inArg.Get(context);
            }

            // A missing key throws rather than returning null, and the message shows the short
            // parameter name, not the joined key.
            throw new WorkflowActivityRuntimeException("Cannot find Parameter with name '{0}' in Activity '{1}'", paramName, activityDisplayName);
        }
    }
}
