namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Type of tickets and tasks we are going to recalculate on in windows service.
    /// </summary>
    public enum ActivityObjectType
    {
        /// <summary>
        /// Is not defined
        /// </summary>
        Undefined,
        /// <summary>
        /// Task type
        /// </summary>
        Task,
        /// <summary>
        /// Incident type
        /// </summary>
        Incident,
        /// <summary>
        /// Problem type
        /// </summary>
        Problem,
        /// <summary>
        /// Kept in this position because the enum's numeric values follow declaration order;
        /// inserting above it shifts every later value.
        /// </summary>
        Alert,
        /// <summary>
        /// Change-Request type
        /// </summary>
        Change,
        /// <summary>
        /// Workflow Task type
        /// </summary>
        WorkflowTask,
        /// <summary>
        /// Approval Task type
        /// </summary>
        ApprovalTask,
        /// <summary>
        /// Change-Approval type
        /// </summary>
        ChangeApproval,
        /// <summary>
        /// Base ticket type
        /// </summary>
        Ticket,
        /// <summary>
        /// Service Request type
        /// </summary>
        ServiceRequest
    }
}
