/*
 * Sends an email built from a stored email descriptor. Execute resolves the descriptor and an
 * optional signature through the object reference processor. It maps the configured parameters
 * into a name-to-value dictionary and builds To, CC and BCC sets from user references, role
 * references and plain address lists. It then passes everything to the email service in one call.
 * User and role references are resolved to object IDs and checked against the database, so only
 * IDs found there are sent and the rest are logged as warnings. CacheMetadata reports design-time
 * errors when no TO source is set or required parameters are marked undefined.
 */
using System;
using System.Activities;
using System.Activities.Validation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Email.Contracts.DataContracts;
using Valnonex.Email.Contracts.ServiceContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;

namespace Valnonex.Workflows.Activities
{
    [DisplayName("Send Email UUX")]
    public sealed class SendEmailUUX : ObjectReferenceActivity
    {
        public SendEmailUUX() : base()
        {
            DisplayName = "Send E-Mail UUX";
            // Starts as NotAvailable, so the required-parameters check in CacheMetadata does not
            // fire until something sets this to Required.
            ParametersState = ParametersState.NotAvailable;
        }

        [RequiredArgument]
        [Category("Descriptor")]
        [DisplayName("Email Descriptor")]
        public ObjectReference EmailDescriptor { get; set; }

        /// <summary>
        /// Each entry's Name becomes a key sent to the email service; a trailing '*' is dropped
        /// from the key, but the full name is still used to look up the value.
        /// </summary>
        [Browsable(true)]
        [Category("Descriptor")]
        public List<ObjectExpressionParameter> Parameters { get; set; }

        [Category("Properties")]
        [DisplayName("Sender Address")]
        public InArgument<string> SenderAddress { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipients (TO)")]
        public List<ObjectReference> RecipientsTo { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipients Roles(TO)")]
        public List<ObjectReference> RecipientRoles { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipient Addresses (TO)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesTo { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipient Addresses (CC)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesCc { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipient Addresses (BCC)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesBcc { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipients (CC)")]
        public List<ObjectReference> RecipientsCc { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipients Roles(CC)")]
        public List<ObjectReference> RecipientRolesCC { get; set; }

        [Category("Recipients")]
        [DisplayName("Recipients (BCC)")]
        public List<ObjectReference> RecipientsBcc { get; set; }

        [Category("Properties")]
        [DisplayName("Email Signature")]
        public ObjectReference Signature { get; set; }

        [Category("Properties")]
        [DisplayName("Attachments (file Ids)")]
        public InArgument<Guid[]> FileIds { get; set; }

        [Category("Properties")]
        public MailPriority Priority { get; set; }

        /// <summary>
        /// Hidden from the property grid; only the value Required changes validation.
        /// </summary>
        [Browsable(false)]
        public ParametersState ParametersState { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            ObjectReferenceProcessor processor = CreateObjectReferenceProcessor(context);
            // The descriptor ID is resolved before the context scope is opened; the other
            // references are resolved inside it.
            var emailDescriptorSendInfo = new EmailDescriptorSendInfo
            {
                DescriptorId = processor.GetSingleObjectId(EmailDescriptor)
            };

            IExtensionExecutor extensionExecutor = context.GetExtension<IExtensionExecutor>();

            using (extensionExecutor.CreateContextScope(context))
            {
                IEmailService svc = extensionExecutor.Get<IEmailService>();

                Guid signatureId = processor.GetSingleObjectId(Signature);
                // Guid.Empty means no signature resolved, so the Signature field is left unset
                // instead of being given an empty ID.
                if (signatureId != Guid.Empty)
                {
                    emailDescriptorSendInfo.Signature = signatureId;
                }

                emailDescriptorSendInfo.Priority = Priority;

                if (Parameters != null)
                {
                    // ToDictionary throws on duplicate keys, so 'Name' and 'Name*' both map to the
                    // key 'Name' and stop the send. When Parameters is null, the dictionary is
                    // never set.
                    emailDescriptorSendInfo.Parameters = Parameters.ToDictionary(
                        p => p.Name.EndsWith("*") ? p.Name.Substring(0, p.Name.Length - 1) : p.Name,
                        p => GetParameterValue(p.Name, "Parameters", context)
                    );
                }

                string sender = SenderAddress.Get(context);
                // A null or empty sender leaves From unset.
                if (!string.IsNullOrEmpty(sender))
                {
                    emailDescriptorSendInfo.From = sender;
                }
                emailDescriptorSendInfo.To = GetRecipients(RecipientsTo, RecipientAddressesTo.Get(context), RecipientRoles, processor, "To");
                emailDescriptorSendInfo.CC = GetRecipients(RecipientsCc, RecipientAddressesCc.Get(context), RecipientRolesCC, processor, "CC");
                // BCC has no role list, so its Roles resolve from null and come back null.
                emailDescriptorSendInfo.BCC = GetRecipients(RecipientsBcc, RecipientAddressesBcc.Get(context), null, processor, "BCC");
                emailDescriptorSendInfo.FileIds = FileIds.Get(context);

                svc.SendEmail(emailDescriptorSendInfo);
            }
        }

        /// <summary>
        /// Joins plain addresses with commas, so {"a@x", "b@y"} becomes "a@x,b@y", and resolves
        /// users and roles against their own classes. A null or empty address list leaves Emails
        /// unset.
        /// </summary>
        private static EmailReceptionKindInfo GetRecipients(IEnumerable<ObjectReference> objRefs, ICollection<string> emails, IEnumerable<ObjectReference> roles, ObjectReferenceProcessor processor, string recipientKind)
        {
            var result = new EmailReceptionKindInfo();

            if (emails != null && emails.Count > 0)
            {
                result.Emails = string.Join(",", emails);
            }

            result.Users = GetRecipientObjects(objRefs, processor, "SPSUserClassBase", recipientKind);
            result.Roles = GetRecipientObjects(roles, processor, "SPSSecurityClassRole", recipientKind);

            return result;
        }

        /// <summary>
        /// Returns the IDs among the resolved references that exist in the given class, or null
        /// when there are no references or none resolve. For example, if the references resolve to
        /// A, B and C and only A and C are found, it logs B as missing and returns A and C.
        /// </summary>
        private static Guid[] GetRecipientObjects(IEnumerable<ObjectReference> objRefs, ObjectReferenceProcessor processor, string className, string receptionKind)
        {
            // Materialised once so the length can be checked and the same array passed to the
            // processor.
            ObjectReference[] packedObjRefs = objRefs != null ? objRefs.ToArray() : null;
            if (packedObjRefs != null && packedObjRefs.Length > 0)
            {
                Guid[] objIds = processor.GetReferencedObjectIds(packedObjRefs);
                if (objIds != null && objIds.Length > 0)
                {
                    // The method is static and receives no context, so the data reader is reached
                    // through the processor's context.
                    IDataReaderProvider dataReaderProvider = processor.Context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();
                    string inCondition = AsqlHelper.BuildInCondition("[Expression-ObjectID]", objIds);
                    DataRow[] rows = dataReaderProvider.GetDataList(className, "[Expression-ObjectID] as ObjId", inCondition);
                    Guid[] dbObjIds = rows.Cast<DataRow>().Select(row => (Guid)row["ObjId"]).ToArray();
                    // Except is a set difference, so a repeated missing ID is reported once.
                    var missingIds = objIds.Except(dbObjIds).ToList();

                    if (missingIds.Any())
                    {
                        string receptors = string.Join(", ", missingIds.Select(item => string.Format("'{0}'", item)));
                        LogManager.Log.Warning("Can not find users for {0}. Users: {1}", receptionKind, receptors);
                    }

                    return dbObjIds;
                }
                else
                {
                    // References were given but none resolved to an ID; the caller gets null for
                    // this list.
                    LogManager.Log.Warning("Can not find any user for {0}.", receptionKind);
                }
            }

            return null;
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Only null counts as undefined here; an empty list or an unbound argument object
            // passes this check.
            if (RecipientsTo == null && RecipientAddressesTo == null && RecipientRoles == null)
            {
                metadata.AddValidationError("please define or Recipients (TO), Recipient Addresses (TO) or Recipient Roles (TO)");
            }

            if (ParametersState == ParametersState.Required)
            {
                // Parameters carries no DisplayName attribute, so the message falls back to the
                // property name 'Parameters'.
                PropertyInfo parameters = GetType().GetProperty("Parameters");
                DisplayNameAttribute displayName = parameters.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault();
                string propDisplayName = displayName == null ? parameters.Name : displayName.DisplayName;
                // The false flag makes this an error rather than a warning, and it is tied to the
                // property by its display name.
                var error = new ValidationError(string.Format("Not all required parameters in property '{0}' are defined.", propDisplayName), false, propDisplayName);
                metadata.AddValidationError(error);
            }
        }
    }
}
