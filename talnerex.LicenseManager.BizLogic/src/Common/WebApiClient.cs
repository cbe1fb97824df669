using System;

namespace talnerex.LicenseManager.BizLogic
{
    /// <summary>
    /// Calls an operation of the application server's web API, named by its id, with named
    /// arguments; the host registers the implementation in the service locator.
    /// </summary>
    public interface IWebApiClient
    {
        T Run<T>(Guid operationId, Argument[] arguments);

        void Run(Guid operationId, Argument[] arguments);
    }

    /// <summary>
    /// One named argument of a web API call.
    /// </summary>
    public class Argument
    {
        public Argument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>
    /// Status of a background process shown to the users in the notifications.
    /// </summary>
    public class BackgroundNotificationStatus
    {
        public Guid ProcessId { get; set; }

        public string Status { get; set; }

        public int ProgressPercentage { get; set; }
    }
}
