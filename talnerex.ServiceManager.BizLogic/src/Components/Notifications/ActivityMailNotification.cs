/*
 * Sends email about a ticket-type object, given by type id and object id, through the mail
 * pipeline of its generic base. The base SendEmail resolves recipients and builds the engine
 * descriptor. It calls back here for a default subject and sender when the caller gives none, and
 * for extra template parameters just before dispatch. One instance, created on first access of
 * Instance, serves all callers.
 */
using System;
using Valnonex.Email.Contracts.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.ServiceManager.Common.DataContracts;
using System.Linq;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.ServiceManager.Common.Config;
using ObjectReader = talnerex.SPS.DataLayer.DataReader.ObjectReader;

namespace talnerex.ServiceManager.BizLogic.Components.Notifications
{
    /// <summary>
    /// Sends email with a reference to a service request or ticket.
    /// </summary>
    public class ActivityMailNotification : MailNotification<ActivityEmailInfo>
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static ActivityMailNotification Instance
        {
            get
            {
                //not need of internal lock in singleton, as .NET provide that itself
                return SingletoneProvider._instance;
            }
        }

        /// <summary>
        /// Inner class for singleton instanciation.
        /// </summary>

        class SingletoneProvider
        {
            /// <summary>
            /// Assigned once by the static constructor below, which the runtime runs before this
            /// field is first read, so Instance does not return null.
            /// </summary>
            internal static ActivityMailNotification _instance;

            static SingletoneProvider()
            {
                _instance = new ActivityMailNotification();
            }
        }

        private ActivityMailNotification() { } //Disable Default Constructor

        /// <summary>
        /// Sends email a reference to a service request.
        /// </summary>
        /// <param name="emailInfo">Email parameters</param>
        /// <param name="typeId">Type Id</param>
        /// <param name="objectId">Object Id</param>
        public void SendEmail(EmailInfo emailInfo, Guid typeId, Guid objectId)
        {
            // Wraps the plain email parameters with type and object id so the overrides below can
            // read the referenced object.
            SendEmail(new ActivityEmailInfo(emailInfo, typeId, objectId));
        }

        protected override string GetDefaultSubject(ActivityEmailInfo emailInfo)
        {
            // Reads ticket number and subject of the referenced object in one expression, giving
            // "#<number> - <subject>. " followed by the localized prefix; used only when the
            // caller's subject is null or empty.
            return $"#{ObjectReader.GetValue(emailInfo.TypeId, emailInfo.ObjectId, "RelatedSPSActivityClassBase.TicketNumber + ' - ' + RelatedSPSActivityClassBase.Subject")}. {GetPageString("CallbackSubjectPrefix")}";
        }

        protected override string GetDefaultSender(ActivityEmailInfo emailInfo)
        {
            // Picks the sender by object type when the caller gives no sender address.
            return GeneralSettings.GetDefaultEmailSenderForType(emailInfo.TypeId);
        }

        protected override void OnBeforeSendViaEmailEngine(EmailDescriptorSendInfo descriptor, ActivityEmailInfo emailInfo)
        {
            // Only these six types get portal link parameters. Task and problem get a hidden link;
            // the other four get a visible one.
            var ticketTypes = new[] { SVMConst.TicketTypeId, SVMConst.ServiceRequestTypeId, SVMConst.IncidentTypeId, SVMConst.TaskTypeId, SVMConst.ProblemTypeId, SVMConst.ChangeRequestTypeId };
            var ticketImplementionTypes = new[] { SVMConst.TaskTypeId, SVMConst.ProblemTypeId };
            if (ticketTypes.Any(t => emailInfo.TypeId == t) && GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.AddSSPLinkToEmails)
            {
                descriptor.Parameters.Add("Ticket", emailInfo.ObjectId);
                descriptor.Parameters.Add("ObjectTypeName", SPSDataEngineSchemaReader.TypeGetNameFromID(emailInfo.TypeId));

                if (ticketImplementionTypes.Any(t => emailInfo.TypeId == t))
                {
                    descriptor.Parameters.Add("TicketLinkIsVisibleInSSP", false);
                }
                else
                {
                    descriptor.Parameters.Add("TicketLinkIsVisibleInSSP", true);
                }
            }
        }
    }
}
