using System;
using talnerex.SPS.Config;

namespace talnerex.SPS.Utility.WorkflowEngine
{
    /// <summary>
    /// Addresses the cloud worker of the workflow engine talks to.
    /// </summary>
    public static class WorkflowEngineHelper
    {
        /// <summary>
        /// Address under which the cloud worker calls back for access tokens (setting; empty when not set).
        /// </summary>
        public static string GetCloudWorkerCallbackUrl()
        {
            return Provider.Settings.GetString("talnerex.SPS.WorkflowEngine-cloudWorkerCallbackUrl", string.Empty);
        }

        /// <summary>
        /// Service bus token endpoint of the given cloud worker server; empty when no server is set.
        /// </summary>
        public static string GetCloudWorkerServiceBusTokenUrl(string cloudWorkerServerUrl)
        {
            if (string.IsNullOrWhiteSpace(cloudWorkerServerUrl))
                return string.Empty;
            return cloudWorkerServerUrl.TrimEnd('/') + "/servicebus/token";
        }
    }
}
