namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// State of an activity (SPSCommonClassBase.State). New is 200 and Closed 204, the codes
    /// the ticket queries use; ActivityStateClosed is Closed under its pickup name.
    /// </summary>
    public enum ActivityState
    {
        New = 200,
        Accepted = 201,
        InProcess = 202,
        Paused = 203,
        Closed = 204,
        ActivityStateClosed = Closed,
        ENDED = Closed,
        StrClosed = Closed,
        Solved = 205,
        Approved = 206,
        ActivityStateClassificationComplete = 207,
        SVMTask_Initial = 300,
        SVMTask_Accepted = 301,
        SVMTask_Working = 302,
        SVMTask_Rejected = 303,
        SVMTask_Closed = 304
    }

    /// <summary>
    /// State of a change request: from New (10001) to Closed (10013).
    /// </summary>
    public enum ChangeState
    {
        SVMChange_New = 10001,
        SVMChange_Decided = 10002,
        SVMChange_Agreed = 10003,
        SVMChange_Rejected = 10004,
        SVMChange_Closed = 10013,
        // Names of the portal pages: a change waiting for its approvals, declined, closed.
        InApproval = SVMChange_Decided,
        StrDelined = SVMChange_Rejected,
        Closed = SVMChange_Closed
    }

    /// <summary>
    /// State values of a ticket's int State member; Default (0) means "not given".
    /// </summary>
    public static class TicketBaseState
    {
        public const int Default = 0;
        public const int New = (int)ActivityState.New;
        public const int Accepted = (int)ActivityState.Accepted;
    }

    /// <summary>
    /// Task type values of a task's int TaskType member; Default (0) means "not given".
    /// </summary>
    public static class BaseTaskType
    {
        public const int Default = 0;
        public const int Normal = 1;
    }
}
