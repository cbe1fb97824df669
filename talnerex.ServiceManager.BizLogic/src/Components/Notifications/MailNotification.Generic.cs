/*
 * Builds and dispatches an email through the resolved email service for any EmailInfo subtype.
 * SendEmail checks its input, looks up addresses for supplier and contact recipients in the data
 * layer, and fills subject, body and reply body. GetEmailDescriptor then sorts recipients into To,
 * Cc and Bcc lists of addresses, users and roles. Derived senders use the virtual members to
 * supply a default subject and sender. They add template parameters in OnBeforeSendViaEmailEngine,
 * which runs after the descriptor is built and before sending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Valnonex.Common;
using Valnonex.Email.Contracts.DataContracts;
using Valnonex.Email.Contracts.ServiceContracts;
using EmailReceptionKindInfo = Valnonex.Contracts.ServiceManagement.DataContracts.EmailReceptionKindInfo;
using ReceptionKind = talnerex.SPS.Contracts.ServiceManager.DataContracts.ReceptionKind;
using Valnonex.Hosting.Contracts;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using talnerex.SPS.Contracts.Alerting;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.Components.Notifications
{
    /// <summary>
    /// Sends mail.
    /// </summary>
    public class MailNotification<TEmailInfo> where TEmailInfo : EmailInfo
    {
        /// <summary>
        /// Placed in DescriptorId of every descriptor this class builds; derived types may override
        /// it.
        /// </summary>
        protected virtual Guid EmailWidgetId => new Guid(@"bb85e33b-b6ea-c817-9565-08d6da110a6d");

        /// <summary>
        /// Sends email with setup parameters.
        /// </summary>
        /// <param name="emailInfo">Email parameters</param>
        public void SendEmail(TEmailInfo emailInfo)
        {
            if (emailInfo == null)
            {
                // A null argument fails here before any lookup; a null or empty recipient list
                // fails next with a localized message.
                throw new ArgumentException(@"EmailInfo is not defined");
            }
            if (emailInfo.EmailRecipients == null || emailInfo.EmailRecipients.Count == 0)
            {
                throw new Exception(GetPageString("Error.RecipientNotDefined"));
            }

            // Suppliers and contacts are looked up in their own classes. The lookup writes
            // addresses into these same recipient objects, so the descriptor built below sees
            // them.
            var suppliers =
                emailInfo.EmailRecipients.FindAll(
                    x => x.TypeId == SVMConst.SPSSupplierTypeId);
            if (suppliers.Count > 0)
            {
                FillRecipientEmailAddress(@"SPSAddressClassBase", "eMail", suppliers);
            }

            var contacts =
                emailInfo.EmailRecipients.FindAll(
                    x => x.TypeId == SVMConst.SPSContactTypeId);
            if (contacts.Count > 0)
            {
                FillRecipientEmailAddress(@"SPSContactClassBase", "eMail", contacts);
            }

            // An empty subject falls back to GetDefaultSubject, which throws in this base class,
            // so callers of a non-overriding sender must pass a subject.
            var subject = string.IsNullOrEmpty(emailInfo.Subject)
                              ? GetDefaultSubject(emailInfo)
                              : emailInfo.Subject;

            //Body
            string emailBody = string.IsNullOrEmpty(emailInfo.MessageHTML) ? String.Empty : emailInfo.MessageHTML;

            //Reply Body
            string emailReplyBody = string.IsNullOrEmpty(emailInfo.ReplyMessage) ? String.Empty : emailInfo.ReplyMessage;

            // When no resolver or no email service is registered, both null-conditional steps
            // yield null and the mail is not sent, with no exception.
            var itid = DependencyResolver.ServiceLocator.Current.GetInstance<IDependencyResolver>()?.Get<IEmailService>();

            var emailDescriptor = GetEmailDescriptor(emailInfo, emailBody, emailReplyBody, subject);
            // Runs once the descriptor and its Parameters dictionary exist, so overrides can add
            // entries to it.
            OnBeforeSendViaEmailEngine(emailDescriptor, emailInfo);

            itid?.SendEmail(emailDescriptor);
        }

        /// <summary>
        /// Sender used when emailInfo.SendersEmailAddress is empty.
        /// </summary>
        protected virtual string GetDefaultSender(TEmailInfo emailInfo)
        {
            return GlobalConfigurationProvider.Instance.GlobalConfiguration.AlertingConfiguration.DefaultSender;
        }

        protected virtual string GetPageString(string id)
        {
            // Strings are read under the non-generic MailNotification type for every derived
            // sender, so all of them share one resource set.
            return GRM.GetString(typeof(MailNotification), id);
        }

        protected virtual string GetDefaultSubject(TEmailInfo emailInfo)
        {
            // Throws ArgumentNullException named emailInfo.Subject; derived senders override this
            // to build a subject from their own data.
            throw new ArgumentNullException(
                "emailInfo.Subject", GetPageString("Error.EmptySubject"));
        }

        /// <summary>
        /// Fills emailAddress to recipients in the emailRecipientsInfo list.
        /// Note: must be called ones before first change of recipients
        /// </summary>
        /// <param name="className">Class that contain email property</param>
        /// <param name="emailAttributeExpression">Expression of email attribute</param>
        /// <param name="recipients">emailRecipientsInfo list</param>

        protected virtual void FillRecipientEmailAddress(string className, string emailAttributeExpression, List<EmailRecipientInfo> recipients)
        {
            // Selects object id and the given address expression for all recipient ids in one IN
            // query.
            var sql = new FragmentRequestBase(
                className, ColumnSelectOption.All,
                $"[Expression-ObjectID] as ObjectID, {emailAttributeExpression} as MailAddress")
            {
                Where = DALHelper.BuildInCondition("[Expression-ObjectID]",
                  recipients.ConvertAll(
                    x => x.ObjectId))
            };
            // Load runs the query; rows are then read from the table named by SelectTableName.
            sql.Load();

            var recipientsRows = sql.DataSet.Tables[sql.SelectTableName].Rows;
            foreach (DataRow recipientRow in recipientsRows)
            {
                var emailAddress = ConvertHelper.ParseString(recipientRow["MailAddress"], string.Empty);

                // Rows with an empty address leave the recipient's EmailAddress as it was.
                if (emailAddress.Length > 0)
                {
                    var recipientObjId = ConvertHelper.ParseGuid(recipientRow["ObjectID"]);
                    // FindLast gives the address only to the last recipient with that id; earlier
                    // duplicates keep their old value.
                    recipients.FindLast(x => x.ObjectId == recipientObjId).EmailAddress = emailAddress;
                }
            }
        }

        protected virtual void OnBeforeSendViaEmailEngine(EmailDescriptorSendInfo descriptor, TEmailInfo emailInfo)
        {
        }

        /// <summary>
        /// Method to return the email descriptor incl. required parameters
        /// </summary>
        /// <param name="emailInfo">object with information about the email</param>
        /// <param name="emailBody">Email Body</param>
        /// <param name="emailReplyBody">Email Reply Body</param>
        /// <param name="decodedSubject">Email Subject</param>
        /// <returns>EmailDescriptorSendInfo Object</returns>
        private EmailDescriptorSendInfo GetEmailDescriptor(TEmailInfo emailInfo, string emailBody, string emailReplyBody, string decodedSubject)
        {
            var parameters = new Dictionary<string, object>
            {
                {"Body", emailBody},
                {"Subject", decodedSubject},
                {"ReplyBody", emailReplyBody}
            };
            var emails = new StringBuilder();
            var tos = new StringBuilder();
            var bccs = new StringBuilder();

            var toUsers = new List<Guid>();
            var ccUsers = new List<Guid>();
            var bccUsers = new List<Guid>();
            var toRoles = new List<Guid>();
            var ccRoles = new List<Guid>();
            var bccRoles = new List<Guid>();

            // Recipients with a ReceptionKind other than To, Cc or Bcc are not added to any list.
            foreach (var recipient in emailInfo.EmailRecipients)
            {
                switch (recipient.ReceptionKind)
                {
                    case ReceptionKind.To:
                        AddRecipients(recipient, tos, toUsers, toRoles);
                        break;
                    case ReceptionKind.Cc:
                        AddRecipients(recipient, emails, ccUsers, ccRoles);
                        break;
                    case ReceptionKind.Bcc:
                        AddRecipients(recipient, bccs, bccUsers, bccRoles);
                        break;
                }
            }

            // From falls back to GetDefaultSender when no sender address is given; a null
            // SignatureId becomes Guid.Empty.
            return new EmailDescriptorSendInfo
            {
                From = string.IsNullOrEmpty(emailInfo.SendersEmailAddress) ? GetDefaultSender(emailInfo) : emailInfo.SendersEmailAddress,
                To = GetEmailReceptionKindInfo(toUsers, toRoles, tos),
                CC = GetEmailReceptionKindInfo(ccUsers, ccRoles, emails),
                BCC = GetEmailReceptionKindInfo(bccUsers, bccRoles, bccs),
                DescriptorId = EmailWidgetId,
                Parameters = parameters,
                FileIds = emailInfo.Attachments,
                Signature = emailInfo.SignatureId ?? default(Guid),
                SkipSplitting = emailInfo.SkipSplitting
            };
        }

        private void AddRecipients(EmailRecipientInfo recipient, StringBuilder emails, List<Guid> users, List<Guid> roles)
        {
            // An explicit address wins. Without one, users and roles go in by id, and any other
            // type is dropped, such as a contact whose lookup found no address.
            if (!string.IsNullOrWhiteSpace(recipient.EmailAddress)) emails.AppendFormat(recipient.EmailAddress + ",");
            else if (recipient.TypeId == SVMConst.SPSUserTypeId) users.Add(recipient.ObjectId);
            else if (recipient.TypeId == SVMConst.SPSSecurityTypeRoleId) roles.Add(recipient.ObjectId);
        }

        private EmailReceptionKindInfo GetEmailReceptionKindInfo(List<Guid> users, List<Guid> roles, StringBuilder emails)
        {
            // Cuts the trailing comma from the joined list, so "a,b," becomes "a,b"; with no
            // addresses Emails is null.
            return new EmailReceptionKindInfo
            {
                Users = users.ToArray(),
                Roles = roles.ToArray(),
                Emails = emails.Length > 0 ? emails.ToString(0, emails.Length - 1) : null
            };
        }
    }
}
