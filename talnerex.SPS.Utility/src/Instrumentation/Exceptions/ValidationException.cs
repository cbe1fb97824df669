using System;

namespace talnerex.SPS.Instrumentation.Exceptions
{
    /// <summary>
    /// Input or navigation that the product's rules refuse; the message is shown to the user.
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message)
        {
        }
    }
}
