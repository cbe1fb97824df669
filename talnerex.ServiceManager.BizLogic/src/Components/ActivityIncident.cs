/*
 * Handles incident tickets: fixing their type id, updating an existing incident from an
 * UpdateIncidentInfo, and passing the initiator mail setting on to related incidents. Update loads
 * the stored object and records its OLA before the common properties are applied. It then resets
 * or recalculates escalation points depending on whether the OLA changed. Next it writes the
 * incident-only columns, where a null input leaves a column unchanged and an empty value clears
 * it. Finally it raises the modifying event and hands the object to UpdateTicket.
 */
using System;
using System.Data;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Common;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using EscalationCalculations = talnerex.ServiceManager.BizLogic.Components.EscalationCalculations;
using talnerex.ServiceManager.Common.DataContracts;
namespace talnerex.ServiceManager.BizLogic.Components
{
    public class ActivityIncident : ActivityTicketCommon
    {
        public ActivityIncident() : this(Guid.Empty) { }

        public ActivityIncident(Guid objectId)
            : this(objectId, ActivityObjectType.Incident)
        { }

        /// <summary>
        /// Protected so that derived ticket classes can reuse the incident behaviour under a
        /// different activity type.
        /// </summary>
        protected ActivityIncident(Guid objectId, ActivityObjectType activityType)
           : base(objectId, activityType)
        { }

        public override Guid TypeId => SVMConst.IncidentTypeId;

        /// <summary>
        /// Creates a new incident
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public ActivityIncident CreateIncident(IncidentInfo info)
        {
            this.Create(info);

            return this;
        }

        /// <summary>
        /// Updates an existing incident
        /// </summary>
        /// <param name="info"></param>
        public void Update(UpdateIncidentInfo info)
        {
            if (info == null)
            {
                throw new ArgumentException("Update incident info is not specified");
            }
            // A null info is rejected first, so the Id check never dereferences null.
            if ((info.Id) == Guid.Empty)
            {
                throw new ArgumentException("Incident Object Id is not specified");
            }

            Guid typeId;
            // The ticket type only chooses which type id loads the object; any value not listed
            // falls back to the incident type id.
            switch (info.ActivityTicketType)
            {
                case TicketType.Problem:
                    typeId = SVMConst.TicketTypeId;
                    break;
                case TicketType.Event:
                    typeId = SVMConst.ServiceRequestTypeId;
                    break;
                case TicketType.Incident:
                    typeId = SVMConst.IncidentTypeId;
                    break;
                default:
                    typeId = SVMConst.IncidentTypeId;
                    break;
            }
            SPSObject spsObject = ObjectRequest.GetSPSObject(typeId, (info.Id));
            // An object that cannot be loaded ends the update silently, with nothing written and
            // no event raised.
            if (spsObject == null)
            {
                return;
            }

            // Read before UpdateCommonProperties so the value from before the update can be
            // compared with the OLA afterwards; a null OLA is kept as Guid.Empty.
            var oldOLA = spsObject["SPSActivityClassBase"].Field<Guid?>("OLA") ?? Guid.Empty;

            TaskInfo baseInfo = new TaskInfo();
            Task.FillTaskInfoFromTicketBaseInfo(baseInfo, info);
            UpdateCommonProperties(baseInfo, info, spsObject);

            int? state = spsObject["SPSCommonClassBase"].Field<int?>("State");
            // Escalation counts as active only when EscalationStopped is exactly 0; a null column
            // maps to -1 and counts as stopped.
            bool escalationActive = (spsObject["SPSActivityClassBase"].Field<int?>("EscalationStopped") ?? -1) == 0;
            // Escalation points are skipped only for a paused ticket whose escalation is not
            // active. Example: State Paused with EscalationStopped 1 skips; State Paused with
            // EscalationStopped 0 still recomputes.
            if ((state != (int)ActivityState.Paused) || escalationActive)
            {
                Guid? newOLA = spsObject["SPSActivityClassBase"].Field<Guid?>("OLA");
                // A non-null new OLA that differs from the old one gives Recalculation; an
                // unchanged or null OLA gives Reset. Example: old Guid.Empty and new X gives
                // Recalculation.
                ActivityCommon.SetEscalationPoints(spsObject, (newOLA.HasValue && newOLA.Value != oldOLA) ? EscalationPointCalculations.Recalculation : EscalationPointCalculations.Reset);
            }
            var incidentRow = spsObject["SPSActivityClassIncident"];
            // For each nullable field, null leaves the column as it is and Guid.Empty writes
            // DBNull to clear it.
            if (info.Asset != null)
            {
                incidentRow["Asset"] = (info.Asset.Value == (Guid.Empty)) ? DBNull.Value : (object)info.Asset.Value;
            }
            if (info.AffectedAsset != null)
            {
                incidentRow["AssetAffected"] = (info.AffectedAsset.Value == (Guid.Empty)) ? DBNull.Value : (object)info.AffectedAsset.Value;
            }
            if (info.AffectedService != null)
            {
                incidentRow["ServiceAffected"] = (info.AffectedService.Value == (Guid.Empty)) ? DBNull.Value : (object)info.AffectedService.Value;
            }
            // A negative EntryBy leaves the stored value unchanged.
            if (info.EntryBy >= 0)
            {
                incidentRow["EntryBy"] = info.EntryBy;
            }
            if (info.Template != (Guid.Empty))
            {
                incidentRow["QuickCall"] = (info.Template);
            }
            if (info.UserReachableAt != null)
            {
                // Null leaves the column unchanged, while an empty string clears it to DBNull.
                incidentRow["UserReachableAt"] = (info.UserReachableAt.Length > 0) ? (object)info.UserReachableAt : DBNull.Value;
            }

            // Raised after every column is set and before UpdateTicket, so handlers see the final
            // row values.
            FireModifyingDataObjectEvent(spsObject);
            UpdateTicket(spsObject, info, GetTicketCreator(baseInfo));
        }

        /// <summary>
        /// Creates a specific ActivityCommon class instance
        /// </summary>
        /// <param name="relatedTicket"></param>
        /// <returns></returns>
        protected override ActivityCommon GetRelatedTicketObject(ObjectDescriptor relatedTicket)
        {
            ActivityCommon ticket = base.GetRelatedTicketObject(relatedTicket);
            // Copies this incident's initiator mail setting onto related incidents; other related
            // ticket types are returned unchanged.
            if (ticket is ActivityIncident)
            {
                (ticket as ActivityIncident).SendMailToInitiator = this.SendMailToInitiator;
            }
            return ticket;
        }
    }
}
