/*
 * Defines a serializable exception that has the standard Exception constructors plus the
 * serialization constructor, and adds no fields.
 */
using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.WebUI.Components.Controls.Quickstart
{
    [Serializable]
    public class InvalidQuickStartTypeException : Exception
    {
        public InvalidQuickStartTypeException() : base() { }

        public InvalidQuickStartTypeException(string message) : base(message) { }
        public InvalidQuickStartTypeException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Used when the exception is deserialized; it passes info and context straight to
        /// Exception.
        /// </summary>
        protected InvalidQuickStartTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
