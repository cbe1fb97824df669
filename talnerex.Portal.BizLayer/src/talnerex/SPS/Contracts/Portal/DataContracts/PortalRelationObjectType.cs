namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Type of an object related to a workflow process instance (PLSLProcessInstanceClassRelatedObject.Type): the service booking the workflow runs for (as WorkflowIntegrationType.IntegrationLib) or an activity it created.
    /// </summary>
    public enum PortalRelationObjectType
    {
        Service = talnerex.Portal.Common.DataContracts.WorkflowIntegrationType.IntegrationLib,
        Activity = 2
    }
}
