/*
 * Sends one email through the email service, built from the activity's subject, body, sender,
 * priority, signature and recipient lists. Execute opens a context scope and turns subject and
 * body into culture-keyed localization maps through GetLocalizableAlertParameter. It then fills
 * To, CC and BCC through GetRecipients, which combines plain addresses with user references that
 * GetRecipientObjects checks against the user class. The assembled descriptor, with both maps in
 * its Parameters, is passed to the email service's SendEmail. At design time CacheMetadata reports
 * a validation error when neither TO source is set.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.Contracts.Platform.Data;
using Valnonex.Email.Contracts.DataContracts;
using Valnonex.Email.Contracts.ServiceContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.ActivityInterfaces;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Contracts;
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Workflows.Activities
{
    /// <summary>
    /// Represents the email sending activity.
    /// </summary>
    [DisplayName("Send Email")]
    public sealed class SendEmail : ObjectReferenceActivity, ISendEmailActivity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SendEmail"/> class.
        /// </summary>
        public SendEmail()
            : base()
        {
            DisplayName = "Send E-Mail";
            // Priority starts at Normal unless the workflow sets it.
            Priority = System.Net.Mail.MailPriority.Normal;
        }

        /// <summary>
        /// Localized as non-plain text, while Subject is localized as plain text; a null descriptor
        /// yields a map holding only the key 0 entry.
        /// </summary>
        [RequiredArgument]
        [Category("Properties")]
        public ResourceDescriptor Body { get; set; }

        [RequiredArgument]
        [Category("Properties")]
        public ResourceDescriptor Subject { get; set; }

        [Category("Properties")]
        [DisplayName("Sender Address")]
        public InArgument<string> SenderAddress { get; set; }

        [Category("Properties")]
        [DisplayName("Recipients (TO)")]
        public List<ObjectReference> RecipientsTo { get; set; }

        [Category("Properties")]
        [DisplayName("Recipient Addresses (TO)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesTo { get; set; }

        [Category("Properties")]
        [DisplayName("Recipient Addresses (CC)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesCc { get; set; }

        [Category("Properties")]
        [DisplayName("Recipient Addresses (BCC)")]
        [Description("List of recipients e-mail addresses")]
        public InArgument<ICollection<string>> RecipientAddressesBcc { get; set; }

        [Category("Properties")]
        [DisplayName("Recipients (CC)")]
        public List<ObjectReference> RecipientsCc { get; set; }

        [Category("Properties")]
        [DisplayName("Recipients (BCC)")]
        public List<ObjectReference> RecipientsBcc { get; set; }

        [Category("Properties")]
        public System.Net.Mail.MailPriority Priority { get; set; }

        /// <summary>
        /// Resolved to a single object ID through the reference processor and sent as the
        /// descriptor's Signature.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Email Signature")]
        public ObjectReference Signature { get; set; }

        /// <summary>
        /// The email service reads this value under key 0 to recognise a localized parameter map;
        /// it must stay unchanged.
        /// </summary>
        private static readonly Guid LocalizableParameterIndicator = new Guid("76978EA7-F494-4293-BACE-BBF62241F842");

        /// <summary>
        /// Sends the email.
        /// </summary>
        /// <param name="context">
        /// Currrent workflow execution context.
        /// </param>
        protected override void Execute(NativeActivityContext context)
        {
            // The processor serves the signature, localization and recipient lookups, and its
            // Context gives GetRecipientObjects the data provider.
            var processor = CreateObjectReferenceProcessor(context);

            var ext = context.GetExtension<IExtensionExecutor>();
            // The Subject and Body localization below runs inside this scope, which supplies the
            // component version ID.
            using (var wctx = ext.CreateContextScope(context))
            {
                // The descriptor ID is a fixed value, so every message sent by this activity uses
                // the same descriptor.
                var descriptor = new EmailDescriptorSendInfo
                {
                    DescriptorId = new Guid("73bee287-aa1f-c925-1aa7-08d7666d9e28"),
                    Signature = processor.GetSingleObjectId(Signature)
                };
                var subject = GetLocalizableAlertParameter(ext, processor,
                                            Subject, wctx.ComponentDescriptor.VersionId, true, "Subject");
                var body = GetLocalizableAlertParameter(ext, processor,
                                            Body, wctx.ComponentDescriptor.VersionId, false, "Body");

                // The email service receives Subject and Body as culture-keyed dictionaries, each
                // also carrying the indicator under key 0.
                var parameters = new Dictionary<string, object>
                {
                    { "Subject",  subject},
                    { "Body", body}
                };

                descriptor.Priority = Priority;

                string sender = SenderAddress.Get(context);
                // When no sender is given, From is left unset.
                if (!string.IsNullOrEmpty(sender))
                {
                    descriptor.From = sender;
                }

                // Each recipient kind merges user references with plain addresses; unresolved
                // users are logged and dropped.
                descriptor.To = GetRecipients(RecipientsTo, RecipientAddressesTo.Get(context), processor, ReceptionKind.To);
                descriptor.CC = GetRecipients(RecipientsCc, RecipientAddressesCc.Get(context), processor, ReceptionKind.Cc);
                descriptor.BCC = GetRecipients(RecipientsBcc, RecipientAddressesBcc.Get(context), processor, ReceptionKind.Bcc);

                var emailService = ext.Get<IEmailService>();
                descriptor.Parameters = parameters;
                emailService.SendEmail(descriptor);
            }
        }

        /// <summary>
        /// Builds a map from culture key to localized text for one resource. Supported mail
        /// cultures are deduplicated before the call and the configured default culture is passed
        /// along; when several localizations share a culture, the first one is kept. Key 0 is added
        /// last, so Add throws if a localization already used culture 0.
        /// </summary>
        private Dictionary<int, string> GetLocalizableAlertParameter(IExtensionExecutor executor, ObjectReferenceProcessor processor, ResourceDescriptor resource, Guid versionId, bool isPlainText, string activityPropertyName)
        {
            var result = new Dictionary<int, string>();

            if (resource != null)
            {
                var globalConfiguration = executor.Get<IGlobalConfiguration>();
                var localizationCollection = processor.GenerateLocalizedStringFromResourceDescriptor(
                    resource,
                    versionId,
                    activityPropertyName,
                    isPlainText,
                    globalConfiguration.MailSupportedCultures.Distinct().ToArray(),
                    globalConfiguration.MailDefaultCulture);

                foreach (var localization in localizationCollection)
                {
                    if (!result.ContainsKey(localization.Culture))
                    {
                        result.Add(localization.Culture, localization.Localization);
                    }
                }
            }

            //"LocalizableParameterIndicator" is a special parameter
            //passed to the email service
            //Do not modify it, please!!!
            result.Add(0, LocalizableParameterIndicator.ToString());
            return result;
        }

        /// <summary>
        /// Validates the activity properties.
        /// </summary>
        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
            // Only the TO recipients are required at design time; CC and BCC are optional.
            if (RecipientsTo == null && RecipientAddressesTo == null)
            {
                // Only assignment is checked: an empty recipient list, or an argument that yields
                // null at run time, still passes validation.
                metadata.AddValidationError("please define or Recipients (TO) or Recipient Addresses (TO)");
            }
        }

        /// <summary>
        /// The two sources are independent: with no addresses and no resolved users the result is
        /// still returned, with Emails unset and Users null.
        /// </summary>
        private static EmailReceptionKindInfo GetRecipients(IEnumerable<ObjectReference> objRefs, ICollection<string> emails, ObjectReferenceProcessor processor,
            ReceptionKind receptionKind)
        {
            EmailReceptionKindInfo result = new EmailReceptionKindInfo();
            if (emails != null && emails.Count > 0)
            {
                // Addresses are sent as one comma-separated string; an empty or null collection
                // leaves Emails unset.
                result.Emails = string.Join(",", emails);
            }
            result.Users = GetRecipientObjects(objRefs, processor, "SPSUserClassBase", receptionKind);
            // Roles are always sent empty.
            result.Roles = new Guid[0];

            return result;
        }

        /// <summary>
        /// className sets the class the IDs are checked against; here it is always the user class.
        /// The IDs the query confirms are returned in the order its rows arrive.
        /// </summary>
        private static Guid[] GetRecipientObjects(IEnumerable<ObjectReference> objRefs, ObjectReferenceProcessor processor, string className, ReceptionKind receptionKind)
        {
            // The null-conditional operators make null and empty input behave alike: a null list
            // gives a null array, and null > 0 is false, so the block is skipped.
            var objRefsArray = objRefs?.ToArray();

            if (objRefsArray?.Length > 0)
            {
                var objectIds = processor.GetReferencedObjectIds(objRefsArray);

                if (objectIds?.Length > 0)
                {
                    var dataProvider = processor.Context.GetExtension<IExtensionExecutor>().Get<IDataReaderProvider>();

                    // All IDs are checked in one query with an IN condition on the object ID.
                    var userIdColumnCond = AsqlHelper.BuildInCondition("[Expression-ObjectID]", objectIds);
                    var rows = dataProvider.GetDataList(className, "[Expression-ObjectID] as ObjId", userIdColumnCond).Cast<DataRow>();
                    // Only IDs that exist as users are returned; others are only logged as
                    // warnings.
                    var foundIds = rows.Select(row => (Guid)row["ObjId"]).ToArray();

                    // Except also removes duplicates, so an ID that was requested twice but is
                    // missing is logged only once.
                    var notFoundIds = objectIds.Except(foundIds) //get elements missed in foundIds
                                               .ToList();
                    if (notFoundIds.Any())
                    {
                        var notFoundIdsList = String.Join(", ", notFoundIds.Select(item => $"'{item}'"));
                        LogManager.Log.Warning("Can not find users for {0}. Users: {1}", receptionKind, notFoundIdsList);
                    }

                    return foundIds;
                }
                // Reached when references were given but none resolved to IDs, so no query was
                // run.
                LogManager.Log.Warning("Can not find any user for {0}.", receptionKind);
            }
            // Null when no references are given or none resolve, not an empty array.
            return null;
        }
    }
}
