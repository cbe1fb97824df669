/*
 * Application exception for service management errors, with constructors for a message and
 * optional inner exception, a format string with arguments, and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement
{
    [Serializable]
    public class ServiceManagerException : ApplicationException
    {
        public ServiceManagerException(string message, Exception exception = null)
            : base(message, exception)
        {
        }

        /// <summary>
        /// The message goes through string.Format, so literal braces in it must be doubled.
        /// </summary>
        public ServiceManagerException(string message, params object[] args): base(string.Format(message, args))
        {
        }

        protected ServiceManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
