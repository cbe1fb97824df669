namespace Valnonex.Workflows.Activities.Common
{
    /// <summary>
    /// Names the workflow runtime gives its own technical variables.
    /// </summary>
    public static class WorkflowConstants
    {
        public static class VariableNames
        {
            /// <summary>
            /// Variable holding the id of the workflow component being run.
            /// </summary>
            public const string WorkflowComponentId = "_m42WorkflowComponentId";
        }
    }
}
