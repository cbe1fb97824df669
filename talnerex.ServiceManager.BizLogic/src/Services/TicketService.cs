/*
 * Performs ticket operations (create, close, merge) by choosing the ActivityTicketCommon subclass
 * that matches a ticket type and delegating to it. GetActivityForType is the single place that
 * builds these objects, and it relays each object's ModifyingDataObjectEvent to this service's own
 * event. Close and Merge run inside an SpsBizLogicSecurityContext. The static constructor
 * registers the mapping profile that Close relies on.
 */
using System;
using System.Data;
using System.Linq;
using AutoMapper;

using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;

using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.ServiceManager.Common.Profiles;
using talnerex.SPS.BizLayer.Services.Events;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

using TicketType = System.Guid;

namespace talnerex.ServiceManager.BizLogic.Services
{
    public class TicketService : ITicketService
    {
        /// <summary>
        /// Runs once before the type is first used, so the IncidentCloseInfo mapping in Close
        /// always has CloseTicketProfile registered.
        /// </summary>
        static TicketService()
        {
            AutomapperTypeAdapterRegistry.RegisterProfile(new CloseTicketProfile());
        }

        public event EventHandler<ModifyingDataObjectEventArgs> ModifyingDataObjectEvent;

        /// <summary>
        /// Relies on activityType being Incident, Ticket or ServiceRequest, since only those give a
        /// non-null object from GetActivityForType; returns the ObjectId the activity object holds
        /// after Create.
        /// </summary>
        public Guid CreateActivity(SPS.Contracts.ServiceManager.DataContracts.TicketType activityType,
            TicketActivityInfo info)
        {
            ActivityTicketCommon tac = this.GetActivityForType(activityType, info.ObjectID);
            tac.Create(info);
            return tac.ObjectId;
        }

        public void Close(CloseIncidentInfo info, TicketType? ticketTypeId = null)
        {
            using (new SpsBizLogicSecurityContext())
            {
                //determine the type of the object
                var idType = ticketTypeId ?? GetObjectTypeId(info.Id);
                // Only incident and service request types may be closed. An empty type, which
                // GetObjectTypeId returns when no row is found, is rejected with the same
                // localized message.
                if (idType == Guid.Empty || (idType != SVMConst.IncidentTypeId && idType != SVMConst.ServiceRequestTypeId))
                {
                    throw new InvalidOperationException(GetString("Close.NotAllowedTicketType"));
                }

                // If the type ID maps to no ticket type, tac is null and Close returns without
                // doing anything.
                var tac = GetActivityForTypeId(idType, info.Id);
                if (tac != null)
                {
                    tac.SendMailToAttachedUsers = info.SendMailToUsers;
                    tac.SendMailToInitiator = info.SendMailToInitiator;
                    tac.InformFurtherUsers = info.InformFurtherUsers;
                    tac.CloseRelatedIncidents = info.CloseRelatedIncidents;
                    tac.CausedByTickets = info.CausedByTickets;
                    tac.SendMailToRelatedResponsibleUsersOnClose = info.SendMailToRelatedResponsibleUsers;

                    // A Reason of 427 routes to Resolve and any other reason to Close. Both
                    // receive the same info mapped to IncidentCloseInfo, after the mail and
                    // related-ticket flags above are set.
                    if (info.Reason == 427)
                    {
                        tac.Resolve(AutomapperTypeAdapterRegistry.Mapper.Map<IncidentCloseInfo>(info));
                    }
                    else
                    {
                        tac.Close(AutomapperTypeAdapterRegistry.Mapper.Map<IncidentCloseInfo>(info));
                    }
                }
            }
        }

        /// <summary>
        /// Loads the TypeID from SPSCommonClassBase rows whose UsedInType equals the object ID. It
        /// takes the first row, or Guid.Empty when none match.
        /// </summary>
        private static Guid GetObjectTypeId(Guid objectId)
        {
            var dt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "TypeID", "UsedInType = '" + objectId + "'");

            var dataRow = dt.Rows.Cast<DataRow>().FirstOrDefault();
            return dataRow?.Field<Guid>("TypeID") ?? Guid.Empty;
        }

        private ActivityTicketCommon GetActivityForTypeId(Guid typeId, Guid objectId)
        {
            var activityType = ActivityCommon.GetTicketTypeFromTypeId(typeId);
            return activityType != null ? this.GetActivityForType((SPS.Contracts.ServiceManager.DataContracts.TicketType)activityType, objectId) : null;
        }

        /// <summary>
        /// An empty target ID throws. A null or empty source list returns before any security
        /// context is opened.
        /// </summary>
        public void Merge(MergeTicketsInfo info)
        {
            if (info.TargetObjectId == Guid.Empty)
            {
                throw new ArgumentException("Target Ticket Id is mandatory");
            }

            if (info.ObjectIds == null || info.ObjectIds.Length == 0)
            {
                return;
            }

            using (new SpsBizLogicSecurityContext())
            {
                // determine the type
                SPS.Contracts.ServiceManager.DataContracts.TicketType type = info.TypeId == SVMConst.IncidentTypeId
                    ? SPS.Contracts.ServiceManager.DataContracts.TicketType.Incident
                    : SPS.Contracts.ServiceManager.DataContracts.TicketType.ServiceRequest;

                var tac = GetActivityForType(type, info.TargetObjectId);
                tac.MergeWith(info);
            }
        }

        /// <summary>
        /// Ticket types other than the three listed give null. The relay lambda reads this
        /// service's event when it fires, so subscribers added later still receive forwarded
        /// events.
        /// </summary>
        private ActivityTicketCommon GetActivityForType(SPS.Contracts.ServiceManager.DataContracts.TicketType activityType, Guid objectId)
        {
            ActivityTicketCommon tac = null;

            switch (activityType)
            {
                case SPS.Contracts.ServiceManager.DataContracts.TicketType.Incident:
                    tac = new ActivityIncident(objectId);
                    break;
                case SPS.Contracts.ServiceManager.DataContracts.TicketType.Ticket:
                    tac = new ActivityTicket(objectId);
                    break;
                case SPS.Contracts.ServiceManager.DataContracts.TicketType.ServiceRequest:
                    tac = new ActivityServiceRequest(objectId);
                    break;
            }

            if (tac != null)
            {
                tac.ModifyingDataObjectEvent += (sender, args) =>
                {
                    ModifyingDataObjectEvent?.Invoke(sender, args);
                };
            }

            return tac;
        }

        /// <summary>
        /// Looks up localized text in the resource set scoped to TicketService.
        /// </summary>
        private string GetString(string key)
        {
            return Valnonex.Resources.GRM.GetString(typeof(TicketService), key);
        }
    }
}
