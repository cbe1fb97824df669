using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Valnonex.Workflows.Activities.Common
{
    /// <summary>
    /// Raised by an activity when it cannot do its work at run time; the message may be a format
    /// string with its arguments.
    /// </summary>
    [Serializable]
    public class WorkflowActivityRuntimeException : Exception
    {
        public WorkflowActivityRuntimeException(string message)
            : base(message)
        {
        }

        public WorkflowActivityRuntimeException(string format, params object[] args)
            : base(string.Format(CultureInfo.InvariantCulture, format, args))
        {
        }

        protected WorkflowActivityRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
