/*
 * Builds the activity business object for a type id and object id by testing the type id against
 * eight known activity types in turn, and gives null for any other id. The descriptor and
 * object-id overloads both end in the type-id version. The object-id overload first resolves the
 * type through GetTypeId, so it costs one extra lookup. Callers must check the result for null.
 */
using System;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using ObjectDescriptor = talnerex.SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Creates the business object of an activity from its type id; types that are no activity
    /// give null.
    /// </summary>
    public static class ActivityFactory
    {
        /// <summary>
        /// These are plain equality checks and the first match wins; Guid.Empty or an unlisted type
        /// falls through to null instead of throwing.
        /// </summary>
        public static ActivityBase GetTypedActivity(Guid typeId, Guid objectId)
        {
            if (typeId == SVMConst.IncidentTypeId)
                return new ActivityIncident(objectId);
            if (typeId == SVMConst.ServiceRequestTypeId)
                return new ActivityServiceRequest(objectId);
            if (typeId == SVMConst.ProblemTypeId)
                return new ActivityProblem(objectId);
            // A workflow task also carries TaskTypeId, so it comes back here as ActivityTask, not
            // as ActivityWorkflowTask.
            if (typeId == SVMConst.TaskTypeId)
                return new ActivityTask(objectId);
            if (typeId == SVMConst.ChangeRequestTypeId)
                return new ActivityChangeRequest(objectId);
            if (typeId == SVMConst.TicketTypeId)
                return new ActivityTicket(objectId);
            if (typeId == SVMConst.ChangeApprovalTypeId)
                return new ActivityChangeApproval(objectId);
            if (typeId == SVMConst.ApprovalTaskTypeId)
                return new ActivityApprovalTask(objectId);
            return null;
        }

        public static ActivityBase GetTypedActivity(ObjectDescriptor descriptor) =>
            GetTypedActivity(descriptor.TypeID, descriptor.ObjectID);

        /// <summary>
        /// The type is looked up from the object id first.
        /// </summary>
        public static ActivityBase GetTypedActivity(Guid objectId) =>
            GetTypedActivity(GetTypeId(objectId), objectId);

        public static Guid GetTypeId(Guid objectId) => DataHelper.GetTypeId(objectId);
    }
}
