using System;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Hosting.Contracts;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

namespace talnerex.Portal.BizLayer.Utility
{
    /// <summary>
    /// Handles the ticket (incident or service request) an order is placed from: the ticket keeps
    /// how it is to be handled once the order is provisioned, gets a journal entry of the action,
    /// and waits (paused) for the provisioning when it is to be edited or closed afterwards.
    /// </summary>
    public static class HandlingTicketHelper
    {
        /// <summary>
        /// Attribute of SPSActivityClassIncident holding the TicketHandling of a ticket; read back
        /// when the order is provisioned.
        /// </summary>
        public const string HandleRelatedIncidentAttributeName = "HandleRelatedIncident";

        public static void HandleRelatedTicket(HandlingTicketInfo handlingInfo, Guid ticketTypeId)
        {
            if (handlingInfo == null || handlingInfo.TicketObjectId == Guid.Empty)
            {
                return;
            }
            var handling = (TicketHandling)handlingInfo.RelatedTicketHandling;

            var update = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassIncident"), HandleRelatedIncidentAttributeName,
                "@Handling AS " + HandleRelatedIncidentAttributeName, "[Expression-ObjectID] = @Ticket");
            update.AsqlParameters.Add("@Handling", (int)handling);
            update.AsqlParameters.Add("@Ticket", handlingInfo.TicketObjectId);
            update.Execute();

            string comment;
            switch (handling)
            {
                case TicketHandling.AfterProvisioning:
                    comment = handlingInfo.PauseTicketAndProceedProvisioningComments;
                    break;
                case TicketHandling.AfterProvisioningCompleted:
                    comment = handlingInfo.TicketWillBeClosedAfterProvisioningComments;
                    break;
                default:
                    comment = null;
                    break;
            }

            if (handlingInfo.Action != ActivityAction.Unknown)
            {
                JournalManager.AddJournalEntry(new JournalEntry(handlingInfo.TicketObjectId, ticketTypeId, (int)handlingInfo.Action)
                {
                    Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                    Comments = comment
                });
            }

            // A ticket to be edited or closed after provisioning waits for it.
            if (handling != TicketHandling.None)
            {
                ContainerFactory.Resolver.Get<ICommonActivityService>().PauseActivities(new PauseTicketsInfo
                {
                    TypeIds = new[] { ticketTypeId },
                    ObjectIds = new[] { handlingInfo.TicketObjectId },
                    Comments = comment,
                    CommentsHtml = comment
                });
            }
        }
    }
}
