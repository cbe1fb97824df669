/*
 * Carries out batch and single operations on activities of any type. Each method resolves a typed
 * ActivityBase through ActivityFactory and calls the matching operation on it. Some operations
 * exist only on ActivityCommon and are applied only when the resolved activity is one. Escalation,
 * priority and SLA queries go straight to static helpers on ActivityCommon and
 * ServiceLevelAgreement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class CommonActivityService : ICommonActivityService
    {
        #region ICommonActivityService Members

        /// <summary>
        /// typeIds and objectIds are parallel arrays paired by index, and the loop runs over
        /// typeIds.Length. If objectIds is shorter, an IndexOutOfRangeException is thrown. Pairs
        /// the factory cannot resolve are skipped silently. The other batch methods below follow
        /// the same pattern.
        /// </summary>
        public void CloseActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.Close();
            }
        }

        public void ReopenActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.Reopen();
            }
        }

        /// <summary>
        /// There is no null check here. If the activity cannot be resolved, the Reopen call on a
        /// null reference throws NullReferenceException.
        /// </summary>
        public void Reopen(Guid typeId, Guid activityId, string reasons, string reasonsHtml)
        {
            ActivityBase activity = ActivityFactory.GetTypedActivity(typeId, activityId);
            // Only an ActivityCommon receives the reasons. Any other activity type is reopened
            // without them.
            ActivityCommon activityCommon = activity as ActivityCommon;
            if (activityCommon == null)
            {
                activity.Reopen();
            }
            else
            {
                activityCommon.Reopen(reasons, reasonsHtml);
            }
        }

        public void AcceptActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.Accept();
            }
        }

        public void TakeOverActivities(Guid[] objectIds)
        {
            foreach (Guid objectId in objectIds)
            {
                // Only object ids are given, so the type id is looked up separately for each
                // object before the activity is resolved.
                Guid typeId = ActivityFactory.GetTypeId(objectId);
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeId, objectId);
                if (activity == null)
                    continue;
                activity.TakeOver();
            }
        }

        public void MarkAsReadActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.MarkAsRead();
            }
        }

        public void MarkAsUnreadActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.MarkAsUnread();
            }
        }

        public void EditActivities(Guid[] typeIds, Guid[] objectIds)
        {
            for (int i = 0; i < typeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(typeIds[i], objectIds[i]);
                if (activity == null)
                    continue;
                activity.Edit();
            }
        }

        public void Forward(Guid roleID, Guid userID, Guid olaID, ObjectDescriptor[] selectedObjects, string commentHtml)
        {
            foreach (ObjectDescriptor selectedObject in selectedObjects)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(selectedObject);
                if (activity == null)
                    continue;

                // A separate ForwardActivityData with the same role, user, OLA and comment values
                // is built for each selected activity.
                activity.Forward(new ForwardActivityData
                {
                    RoleID = roleID.DefaultToNull(),
                    UserID = userID.DefaultToNull(),
                    OlaID = olaID.DefaultToNull(),
                    CommentHtml = commentHtml
                });
            }
        }

        public void Postback(Guid typeId, Guid objectId, string comments, string commentsHTML)
        {
            ActivityBase activity = ActivityFactory.GetTypedActivity(typeId, objectId);
            if (activity == null) return;

            activity.Postback(comments, commentsHTML);
        }

        public void PauseActivities(PauseTicketsInfo info)
        {
            // TypeIds and ObjectIds inside info are paired by index, and the whole info object is
            // passed to each activity's Pause.
            for (int i = 0; i < info.TypeIds.Length; i++)
            {
                ActivityBase activity = ActivityFactory.GetTypedActivity(info.TypeIds[i], info.ObjectIds[i]);
                if (activity == null)
                    continue;
                activity.Pause(info);
            }
        }

        public void SendEmail(Guid typeId, Guid activityId, EmailInfo info)
        {
            ActivityBase activity = ActivityFactory.GetTypedActivity(typeId, activityId);
            if (activity == null) return;

            activity.SendEmail(info);
        }

        public void Notify(Guid typeId, Guid activityId, int action, Guid[] recipients, Guid[] recipientRoles)
        {
            LogHelper.WriteLog("Method CommonActivityService.Notify is not implemented.", LogType.WARN);
        }

        public void TrackTime(TrackTimeInfo info)
        {
            ActivityBase activity = ActivityFactory.GetTypedActivity(info.TypeId, info.ObjectId);
            // Activities that are not ActivityCommon, or that are not found, are ignored without
            // any error.
            if (activity is ActivityCommon activityCommon)
                activityCommon.TrackTime(info);
        }

        public int GetPriorityFromImpactAndUrgency(int impact, int urgency)
        {
            return ActivityCommon.GetPriorityFromImpactAndUrgency(impact, urgency);
        }

        public ObjectDescriptor[] GetAutoClosedTickets(ObjectDescriptor ticket)
        {
            // The pattern match is false both for null and for other activity types. Either case
            // returns an empty array.
            return ActivityFactory.GetTypedActivity(ticket) is ActivityCommon ticketCommon
                ? ticketCommon.GetAutoClosedTickets(ticket)
                : Array.Empty<ObjectDescriptor>();
        }

        public Guid GetResponsibleRoleFromCategory(Guid categoryId)
        {
            // An empty category id is rejected before the role lookup.
            if (categoryId == Guid.Empty)
                throw new ArgumentException();
            return ActivityCommon.GetRoleFromCategory(categoryId);
        }

        [Obsolete("Use CalculateEscalationPoints with ActivityEscalationRequestData for more precise calculation")]
        public ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, DateTime ticketCreatedDate, int pausedMinutes)
        {
            // This overload passes null as the ticket type to the shared calculation.
            return ServiceLevelAgreement.CalculateEscalationPoints(slaId, priority, null, ticketCreatedDate, pausedMinutes);
        }

        [Obsolete("Use CalculateEscalationPoints with ActivityEscalationRequestData for more precise calculation")]
        public ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, int ticketType, DateTime ticketCreatedDate, int pausedMinutes)
        {
            return ServiceLevelAgreement.CalculateEscalationPoints(slaId, priority, ticketType, ticketCreatedDate, pausedMinutes);
        }

        /// <summary>
        /// Unlike the obsolete overloads, this one passes PausingData instead of a single
        /// paused-minutes count.
        /// </summary>
        public ActivityEscalationData CalculateEscalationPoints(ActivityEscalationRequestData request) =>
            ServiceLevelAgreement.CalculateEscalationPoints(request.SlaID, request.Priority, request.TicketType, request.CreateDate, request.PausingData);

        public void AddConfigurationItem(Guid activityTypeId, Guid activityId, Guid[] objectIds, Guid objectTypeID)
        {
            ActivityBase activity = ActivityFactory.GetTypedActivity(activityTypeId, activityId);
            if (activity == null) return;
            activity.AddConfigurationItem(objectIds, objectTypeID);
        }

        public Guid[] GetSuitableSLAsForTicket(TicketInfo ticketInfo)
        {
            return ServiceLevelAgreement.GetSuitableSLAsForTicket(ticketInfo).Items.ToArray();
        }

        public void ReactivateActivities(Guid[] activityTypeIds, Guid[] activityIds)
        {
            // The whole batch is handled by an ActivityTask built from the first activity id. An
            // empty activityIds array throws IndexOutOfRangeException here.
            ActivityTask service = new ActivityTask(activityIds[0]);
            service.ReactivateActivities(activityTypeIds, activityIds);
        }

        public TicketSearchResultset ExecuteSearch(TicketSearchAdvanced filters)
        {
            TicketSearchService service = new TicketSearchService();
            return service.Execute(filters);
        }

        public int CalculateImpact(Guid activityObjectId, Guid activityObjectTypeId, int baseImpact, ICollection<Guid> assets, ICollection<Guid> services, ICollection<Guid> linkedAssets, ICollection<Guid> linkedServices)
        {
            // There is no null check here, so an unresolved activity throws NullReferenceException
            // on the next line.
            ActivityBase activity = ActivityFactory.GetTypedActivity(activityObjectTypeId, activityObjectId);

            return activity.CalculateImpact(baseImpact, assets, services, linkedAssets, linkedServices);
        }

        #endregion ICommonActivityService Members
    }
}
