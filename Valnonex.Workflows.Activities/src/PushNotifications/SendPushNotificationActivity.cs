/*
 * Sends a push notification as a workflow step. It resolves the event name, recipients and message
 * texts through an object reference processor and passes them in one call to the push notification
 * service. The Failed output receives the inverse of the service's boolean reply. Optional display
 * data comes from the named expression parameters in Properties. Execution throws before any
 * service call when the event name resolves to blank.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using Valnonex.Common;
using Valnonex.PushNotification.Contracts;
using Valnonex.Workflows.Activities.Common;
using Valnonex.Workflows.Activities.Common.Data;
using Valnonex.Workflows.Activities.Common.Extensions;
using Valnonex.Workflows.Contracts;
using Valnonex.Contracts.Platform.Data;

namespace Valnonex.Workflows.Activities.PushNotifications
{
    [DisplayName("Send Push Notification")]
    public class SendPushNotificationActivity : ObjectReferenceActivity
    {
        public SendPushNotificationActivity()
        {
            DisplayName = "Send Push Notification";
        }

        /// <summary>
        /// Title, Body, Sound and Category are turned into strings at run time by
        /// GenerateStringFromResourceDescriptor, each with its own field name passed along.
        /// </summary>
        [Category("Properties")]
        [RequiredArgument]
        [DisplayName("Alert Title")]
        public ResourceDescriptor Title { get; set; }

        [Category("Properties")]
        [RequiredArgument]
        [DisplayName("Alert Body")]
        public ResourceDescriptor Body { get; set; }

        /// <summary>
        /// Resolved with GetGeneralPickupValue and parsed to a string; a blank result stops Execute
        /// with WorkflowActivityRuntimeException.
        /// </summary>
        [RequiredArgument]
        [Category("Properties")]
        [DisplayName("Event Name")]
        public PickupReference EventName { get; set; }

        /// <summary>
        /// DefaultValue only informs designers and serialization; the property itself stays null
        /// unless it is set.
        /// </summary>
        [Category("Properties")]
        [DefaultValue("default")]
        [RequiredArgument]
        public ResourceDescriptor Sound { get; set; }

        /// <summary>
        /// Resolved to a single object ID and sent as ItemId; SchemaObjectName, EntityName and Url
        /// are passed through unchanged.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Item Object ID")]
        public ObjectReference Object { get; set; }

        [Category("Properties")]
        [DisplayName("Item Class")]
        public string SchemaObjectName { get; set; }

        [Category("Properties")]
        [DisplayName("Item Entity Name")]
        public string EntityName { get; set; }

        [Category("Properties")]
        [DisplayName("URL")]
        public string Url { get; set; }

        [Category("Properties")]
        [DisplayName("Category")]
        public ResourceDescriptor Category { get; set; }

        /// <summary>
        /// Users and Roles are each turned into ID lists by GetReferencedObjectIds, and together
        /// they form the recipients.
        /// </summary>
        [DisplayName("Users")]
        [Category("Properties")]
        public List<ObjectReference> Users { get; set; }

        [Description("References the multiple User Role objects")]
        [DisplayName("User Roles")]
        [Category("Properties")]
        public List<ObjectReference> Roles { get; set; }

        /// <summary>
        /// Each entry's Name is used both to read its value and as the display data key, so two
        /// entries with the same name make GetDisplayData throw ArgumentException.
        /// </summary>
        [Category("Properties")]
        [DisplayName("Data")]
        public List<ObjectExpressionParameter> Properties { get; set; }

        /// <summary>
        /// Set to true when the service reports that the notification was not sent.
        /// </summary>
        [Category("Output")]
        [DisplayName("Failed")]
        public OutArgument<bool> Failed { get; set; }

        protected override bool CanInduceIdle
        {
            get => true;
        }

        #region Methods

        /// <summary>
        /// Sends the push notification to the referenced users and roles.
        /// </summary>
        /// <param name="context">NativeActivityContext</param>
        protected override void Execute(NativeActivityContext context)
        {
            var referenceProcessor = CreateObjectReferenceProcessor(context);

            // An unresolved or null pickup value falls back to the empty string, which the next
            // check rejects.
            var eventName = ConvertHelper.ParseString(referenceProcessor.GetGeneralPickupValue(EventName), string.Empty);

            if (string.IsNullOrWhiteSpace(eventName))
            {
                throw new WorkflowActivityRuntimeException("Push event is not defined");
            }

            var result = false;
            // The context scope wraps only the service call; inside it the executor is fetched
            // from the context a second time.
            var extensionExecutor = context.GetExtension<IExtensionExecutor>();

            using (extensionExecutor.CreateContextScope(context))
            {
                // The event name is sent twice, once on the notification and once inside the
                // payload; every resource text is generated with the same true flag.
                result = context.GetExtension<IExtensionExecutor>().Execute<IPushNotificationService, bool>(
                    svc => svc.SendNotification(new Valnonex.PushNotification.Contracts.PushNotificationInfo()
                    {
                        Event = eventName,
                        UsersId = referenceProcessor.GetReferencedObjectIds(Users),
                        RolesId = referenceProcessor.GetReferencedObjectIds(Roles),
                        Payload = new Valnonex.PushNotification.Contracts.PushNotificationPayload()
                        {
                            Sound = referenceProcessor.GenerateStringFromResourceDescriptor(Sound, "Sound", true),
                            Alert = new Valnonex.PushNotification.Contracts.PushNotificationPayloadAlert()
                            {
                                Title = referenceProcessor.GenerateStringFromResourceDescriptor(Title, "Title", true),
                                Body = referenceProcessor.GenerateStringFromResourceDescriptor(Body, "Body", true)
                            },
                            DisplayData = GetDisplayData(context),
                            Url = Url,
                            Event = eventName,
                            ItemId = referenceProcessor.GetSingleObjectId(Object),
                            ItemClass = SchemaObjectName,
                            EntityName = EntityName,
                            Category = referenceProcessor.GenerateStringFromResourceDescriptor(Category, "Category", true)
                        }
                    }));
            }
            // Failed is set after the scope is disposed; if the service call throws, the exception
            // propagates and Failed is never set.
            Failed.Set(context, !result);
        }

        private Dictionary<string, string> GetDisplayData(ActivityContext context)
        {
            var displayData = new Dictionary<string, string>();
            // A null Properties list yields an empty dictionary rather than null.
            if (Properties != null)
            {
                foreach (var exParam in Properties)
                {
                    // GetParameterValue reads the parameter's current value from the context under
                    // the "Properties" group, and ParseString turns it into text with the empty
                    // string as fallback.
                    var parameterValue = ConvertHelper.ParseString(GetParameterValue(exParam.Name, "Properties", context), string.Empty);
                    displayData.Add(exParam.Name, parameterValue);
                }
            }
            return displayData;
        }
        #endregion # Methods
    }
}
