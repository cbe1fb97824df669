using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.Enum
{
    /// <summary>
    /// Final SPSCommonClassBase.State values of activities: a finished task, a discarded
    /// (closed) change request.
    /// </summary>
    public enum CommonStates
    {
        Finished = ActivityState.SVMTask_Closed,
        Discarded = ChangeState.SVMChange_Closed
    }
}
