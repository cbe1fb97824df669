using System;

namespace talnerex.Empirum.Api
{
    /// <summary>
    /// A call to the deployment server failed or reported a failure; a fault, when there was one, is the inner exception.
    /// </summary>
    public class EmpirumException : Exception
    {
        public EmpirumException(string message) : base(message)
        {
        }

        public EmpirumException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The deployment server's database holds data of an unexpected shape (a wrong type, or several rows where one is expected).
    /// </summary>
    public class EmpirumInvalidDataException : Exception
    {
        public EmpirumInvalidDataException(string message) : base(message)
        {
        }

        public EmpirumInvalidDataException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
