namespace talnerex.ServiceManager.BizLogic.Components
{
    using System;

    using Common.DataContracts;

    /// <summary>
    /// Simple implementation of ActivityBase class for manipulate with base tickets.
    /// </summary>
    public class ActivityTicket : ActivityTicketCommon
    {
        /// <summary>
        /// Public callers always get the Ticket object type; derived types pass their own through
        /// the protected constructor.
        /// </summary>
        public ActivityTicket(Guid objectId)
            : this(objectId, ActivityObjectType.Ticket)
        {
        }

        protected ActivityTicket(Guid objectId, ActivityObjectType activityType)
            : base(objectId, activityType)
        {
        }

        public override Guid TypeId => SVMConst.TicketTypeId;
    }
}
