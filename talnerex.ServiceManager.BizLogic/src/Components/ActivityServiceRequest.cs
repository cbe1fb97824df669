/*
 * Handles service request tickets: it fixes their type id and passes this ticket's initiator mail
 * setting to related tickets that are themselves service requests. Related tickets of other types
 * are returned as the base class created them.
 */
using System;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using Valnonex.Common;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.Common;
using ObjectDescriptor = talnerex.SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor;
using talnerex.ServiceManager.Common.DataContracts;
namespace talnerex.ServiceManager.BizLogic.Components
{
    public class ActivityServiceRequest : ActivityTicketCommon
    {
        public ActivityServiceRequest(Guid objectId)
            : this(objectId, ActivityObjectType.ServiceRequest)
        { }

        /// <summary>
        /// Protected so that derived classes can keep the service request behaviour under a
        /// different activity type.
        /// </summary>
        protected ActivityServiceRequest(Guid objectId, ActivityObjectType activityType)
           : base(objectId, activityType)
        { }

        public override Guid TypeId => SVMConst.ServiceRequestTypeId;

        /// <summary>
        /// Creates a specific ActivityCommon class instance
        /// </summary>
        /// <param name="relatedTicket"></param>
        /// <returns></returns>
        protected override ActivityCommon GetRelatedTicketObject(ObjectDescriptor relatedTicket)
        {
            ActivityCommon ticket = base.GetRelatedTicketObject(relatedTicket);
            // Only related service requests take over the initiator mail setting; other ticket
            // types are left as they are.
            if (ticket is ActivityServiceRequest)
            {
                (ticket as ActivityServiceRequest).SendMailToInitiator = this.SendMailToInitiator;
            }
            return ticket;
        }
    }
}
