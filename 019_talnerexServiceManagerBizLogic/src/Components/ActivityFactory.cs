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
        public static ActivityBase GetTypedActivity(Guid typeId, Guid objectId)
        {
            if (typeId == SVMConst.IncidentTypeId)
                return new ActivityIncident(objectId);
            if (typeId == SVMConst.ServiceRequestTypeId)
                return new ActivityServiceRequest(objectId);
            if (typeId == SVMConst.ProblemTypeId)
                return new ActivityProblem(objectId);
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

    /// <summary>
    /// The data the escalation points of an activity are calculated from.
    /// </summary>
    public static class EscalationPointCalculations
    {
        /// <summary>
        /// SLA points from the SLA and the creation date, less the pausing periods.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Sla =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_SLA] as Guid?,
                obj[SVMConst.CLASS_SPSActivityClassBase]["CreatedDate"] as DateTime?,
                DataHelper.GetPausingPeriods(obj, false),
                SVMConst.PROP_ReactionPoint, SVMConst.PROP_SolutionPoint);

        /// <summary>
        /// OLA points recalculated from the OLA start date, less the pausing periods since then.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Recalculation =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OLA] as Guid?,
                obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OlaStartDate] as DateTime?,
                DataHelper.GetPausingPeriods(obj, true),
                SVMConst.PROP_OlaReactionPoint, SVMConst.PROP_OlaSolutionPoint);

        /// <summary>
        /// OLA points started afresh now, without pausing periods.
        /// </summary>
        public static readonly Func<SPS.DataLayer.SPSObject, (Guid? SLA, DateTime? StartDate, SPS.Contracts.ServiceManager.DataContracts.PausingPeriod[] PausingPeriods, string ReactionPointPropertyName, string SolutionPointPropertyName)> Reset =
            obj => (obj[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_OLA] as Guid?,
                DateTime.UtcNow,
                null,
                SVMConst.PROP_OlaReactionPoint, SVMConst.PROP_OlaSolutionPoint);
    }
}
