using System;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Common base of the ticket-like activities (ticket, incident, service request): the
    /// operations these share are those of ActivityCommon; the subclasses add their own fields.
    /// </summary>
    public abstract class ActivityTicketCommon : ActivityCommon
    {
        protected ActivityTicketCommon(Guid objectId, ActivityObjectType activityType)
            : base(objectId, activityType)
        { }
    }
}
