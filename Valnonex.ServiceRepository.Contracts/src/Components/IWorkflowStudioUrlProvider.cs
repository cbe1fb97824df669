using System;


namespace Valnonex.ServiceRepository.Contracts.Components
{
    /// <summary>
    /// Workflow Studio url provider
    /// </summary>
    public interface IWorkflowStudioUrlProvider
    {
        /// <summary>
        /// Gets the Workflow Studio url
        /// </summary>
        /// <param name="token">WS autherization token</param>
        /// <returns>Workflow Studio url</returns>
        string GetBaseUrl(string token = null);

        /// <summary>
        /// Gets the Workflow Studio url for Workflow Definition
        /// </summary>
        /// <param name="workflowId">Workflow Id</param>
        /// <param name="token">WS autherization token</param>
        /// <returns>Workflow Definition WS url</returns>
        string GetUrlForWorkflowDefinition(Guid workflowId, string token = null);

        /// <summary>
        /// Gets the Workflow Studio url for Workflow Instance
        /// </summary>
        /// <param name="workflowId">Workflow Id</param>
        /// <param name="workflowInstanceId">Workflow Instance Id</param>
        /// <param name="token">WS autherization token</param>
        /// <returns>Workflow Instance WS url</returns>
        string GetUrlForWorkflowInstance(Guid workflowId, Guid workflowInstanceId, string token = null);

        /// <summary>
        /// Produces the token that the URL methods accept as their optional token argument.
        /// </summary>
        string GetAuthToken(string key);
    }
}
