using System;

namespace talnerex.SPS.ApplicationController.General
{
    /// <summary>
    /// An event raised in an application workflow state.
    /// </summary>
    public class ApplicationEvent
    {
        public ApplicationEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// The event of an application workflow state in which an error occurred; the state starts anew.
    /// </summary>
    public class EventException : ApplicationEvent
    {
        public EventException(Exception exception) : base(exception == null ? "Exception" : exception.GetType().Name)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
