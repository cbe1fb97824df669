/*
 * Gives asynchronous code activities the same lazily created internal argument dictionary and
 * parameter lookup as ActivityBase. Building the key and throwing on a missing parameter are left
 * to ActivityBase's static GetParameterValue.
 */
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Valnonex.Workflows.Activities
{
    public abstract class AsyncActivityBase : AsyncCodeActivity
    {
        private IDictionary<string, InArgument> _inArgs;

        [Browsable(false)]
        public IDictionary<string, InArgument> InternalArguments
        {
            get { return _inArgs ?? (_inArgs = new Dictionary<string, InArgument>()); }
        }

        protected object GetParameterValue(string paramName, string propertyName, ActivityContext context)
        {
            return ActivityBase.GetParameterValue(paramName, propertyName, context, InternalArguments, DisplayName);
        }
    }
}
