/*
 * Exception type that carries a message and always wraps an inner exception.
 */
using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class FeedbackServerException : Exception
    {
        /// <summary>
        /// Passes both arguments unchanged to the base Exception constructor.
        /// </summary>
        public FeedbackServerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
