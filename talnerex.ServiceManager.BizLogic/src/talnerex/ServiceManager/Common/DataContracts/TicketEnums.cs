namespace talnerex.ServiceManager.Common.DataContracts
{
    /// <summary>
    /// Journal entry types the service desk writes besides the activity actions (column
    /// ActivityAction of the journal). They lie above the ActivityAction values.
    /// </summary>
    public enum JournalEntryTypes
    {
        Comment = 100,
        CategoryChanged = 101,
        RoleChanged = 102,
        CreatorClosed = 103
    }

    /// <summary>
    /// Error category of a ticket's solution (column ErrorType); None means "not given".
    /// </summary>
    public enum ErrorCategory
    {
        None = 0
    }

    /// <summary>
    /// Error types of a solution as the int values the close infos carry.
    /// </summary>
    public static class SolutionErrorTypeList
    {
        public const int NotDefined = (int)ErrorCategory.None;
    }

    /// <summary>
    /// Ticket type of a service level (column TicketType of SVCServiceLevelAgreementClassServiceLevels);
    /// None: the service level holds for every ticket type.
    /// </summary>
    public enum ServiceLevelTicketsType
    {
        None = 0,
        Ticket = 1,
        Incident = 2,
        ServiceRequest = 3,
        Problem = 4,
        ChangeRequest = 5,
        GroupTicket = 6
    }

    /// <summary>
    /// Completion stage of an activity (SPSCommonClassBase.State).
    /// </summary>
    public enum State
    {
        COMPLETED = 204
    }

    /// <summary>
    /// Reason of a completed activity: CLOSED is the close by the system (no answer of the user).
    /// </summary>
    public enum CompletenessReason
    {
        CLOSED = 401
    }

    /// <summary>
    /// States and reasons of the service desk's own objects (SPSCommonClassBase.State/Reason).
    /// </summary>
    public static class CommonConstants
    {
        public enum State
        {
            /// <summary>A knowledge base article that is no longer valid: the ended state.</summary>
            Expired = 204
        }

        public enum Reason
        {
            KBArticleExpired = 409
        }
    }
}
