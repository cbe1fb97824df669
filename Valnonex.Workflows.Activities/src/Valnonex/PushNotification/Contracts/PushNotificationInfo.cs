using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valnonex.PushNotification.Contracts
{
    /// <summary>
    /// A push notification for an event, to the given users and roles.
    /// </summary>
    [DataContract]
    public class PushNotificationInfo
    {
        [DataMember]
        public string Event { get; set; }

        [DataMember]
        public Guid[] UsersId { get; set; }

        [DataMember]
        public Guid[] RolesId { get; set; }

        [DataMember]
        public PushNotificationPayload Payload { get; set; }
    }

    /// <summary>
    /// What the device receives: the alert shown, the sound, and the item the notification opens.
    /// </summary>
    [DataContract]
    public class PushNotificationPayload
    {
        [DataMember]
        public PushNotificationPayloadAlert Alert { get; set; }

        [DataMember]
        public string Sound { get; set; }

        [DataMember]
        public Dictionary<string, string> DisplayData { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Event { get; set; }

        [DataMember]
        public Guid ItemId { get; set; }

        [DataMember]
        public string ItemClass { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public string Category { get; set; }
    }

    [DataContract]
    public class PushNotificationPayloadAlert
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Body { get; set; }
    }
}
