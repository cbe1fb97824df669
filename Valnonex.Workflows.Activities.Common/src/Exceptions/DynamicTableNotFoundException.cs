/*
 * Defines an exception for a dynamic table that is not found, with the usual three constructors
 * that pass any message and inner exception straight to System.Exception.
 */
namespace Valnonex.Workflows.Activities.Common.Exceptions
{
    public class DynamicTableNotFoundException : System.Exception
    {
        public DynamicTableNotFoundException()
        {
        }

        public DynamicTableNotFoundException(string message)
            : base(message)
        {
        }

        public DynamicTableNotFoundException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
