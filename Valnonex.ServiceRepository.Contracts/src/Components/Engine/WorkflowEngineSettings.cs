namespace Valnonex.ServiceRepository.Contracts.Components.Engine
{
    using System;

    using Valnonex.Workflows.Contracts.Monitoring;

    /// <summary>
    /// Defines the property bag for workflow engine settings which are provided by the application configuration
    /// </summary>
    public class WorkflowEngineSettings
    {
        /// <summary>Gets a value indicating which workflow engine type is configured</summary>
        public WorkflowEngineType WorkflowEngineType { get; set; }

        /// <summary>Gets a value showing if the workflow cloud worker was activated/enabled</summary>
        public bool CloudWorkerEnabled { get; set; }

        /// <summary>Gets the url of the cloud worker server</summary>
        public string CloudWorkerServerUrl { get; set; }

        /// <summary>Gets the OAuth2 client key</summary>
        public string CloudWorkerClientKey { get; set; }

        /// <summary>Gets the OAuth2 client secret</summary>
        public string CloudWorkerClientSecret { get; set; }

        /// <summary>Gets the connector Id</summary>
        public string CloudWorkerConnectorId { get; set; }

        /// <summary>Gets the enterprise Id</summary>
        public string CloudWorkerEnterpriseId { get; set; }

        /// <summary>Gets the service bus token url</summary>
        public string CloudWorkerServiceBusTokenUrl { get; set; }

        /// <summary>Gets the executing ring id where the Cloud Worker should execute</summary>
        public CloudWorkerExecutionRing CloudWorkerExecutionRing { get; set; }

        /// <summary>Gets the application server url</summary>
        public string AppServerUrl { get; set; }

        /// <summary>Gets a special user token used to login at application server</summary>
        public string AppServerToken { get; set; }

        /// <summary>Gets the user id associated with the app server token</summary>
        public Guid AppServerTokenUserId { get; set; }

        /// <summary>Gets the monitoring level which was provided by the service configuration</summary>
        public WorkflowMonitoringLevel WorkflowMonitoringLevel { get; set; }

        /// <summary>Gets the activity loop limit</summary>
        public int ActivityLoopLimit { get; set; }

        /// <summary>
        /// Gets the maximum allowed size for a variable to be serialized for monitoring purpose
        /// </summary>
        public int MonitoringMaxVariableSize { get; set; }
    }
}
