// Stand-in for the platform's web API client: the application server whose API shows background processes to the
// users (the reconciliation notifications, the LIS update's progress) is not on these machines. A call that starts
// a background process answers with a new process id; the other calls are only traced.
using System;

namespace talnerex.LicenseManager.BizLogic
{
    public class WebApiClientStandIn : IWebApiClient
    {
        public T Run<T>(Guid operationId, Argument[] arguments)
        {
            if (typeof(T) != typeof(Guid))
                throw new NotSupportedException($"Web API operation {operationId}: the stand-in only starts background processes.");
            Run(operationId, arguments);
            return (T)(object)Guid.NewGuid();
        }

        public void Run(Guid operationId, Argument[] arguments)
        {
            LogHelper.LogDebug($"Web API operation {operationId} not sent (stand-in), {arguments?.Length ?? 0} argument(s).");
        }
    }
}
