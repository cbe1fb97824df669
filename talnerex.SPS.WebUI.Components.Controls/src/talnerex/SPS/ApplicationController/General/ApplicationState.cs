namespace talnerex.SPS.ApplicationController.General
{
    /// <summary>
    /// Where the user stands in an application workflow: the workflow, its current state and the page showing it,
    /// and the last event raised in it.
    /// </summary>
    public class ApplicationState
    {
        public ApplicationState(string stateName, string workflowName, string pagePath)
        {
            StateName = stateName;
            WorkflowName = workflowName;
            PagePath = pagePath;
        }

        public string StateName { get; private set; }

        public string WorkflowName { get; private set; }

        public string PagePath { get; private set; }

        /// <summary>The page the workflow goes on to; null stays on the current page.</summary>
        public string NextPage { get; set; }

        /// <summary>The last event raised in this state (an EventException when an error occurred).</summary>
        public ApplicationEvent EventTriggered { get; set; }
    }
}
