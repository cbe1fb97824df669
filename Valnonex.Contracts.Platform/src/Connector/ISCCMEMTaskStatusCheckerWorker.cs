/*
 * Worker contract that checks SCCM and EM task status and resumes bookmarked workflows.
 */
namespace Valnonex.Contracts.Platform.Connector
{
    public interface ISCCMEMTaskStatusCheckerWorker
    {
        void ResumeBookmarkedWorkflows();

        void CheckEMTaskStatus();

        void CheckSCCMTaskStatus();
    }
}
