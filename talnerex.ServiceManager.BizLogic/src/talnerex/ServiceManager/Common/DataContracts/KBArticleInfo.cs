using System;
using System.Runtime.Serialization;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.Common.DataContracts
{
    /// <summary>
    /// A value for a named property of an object; applied only where the object has that
    /// column and it is still empty.
    /// </summary>
    [DataContract]
    public class PropertyValue
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }

    /// <summary>
    /// Data of a knowledge base article to create: text as plain and HTML, type, state, author,
    /// categories and extra property values.
    /// </summary>
    [DataContract]
    public class KBArticleInfo
    {
        [DataMember]
        public Guid ObjectID { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DescriptionHTML { get; set; }

        [DataMember]
        public KBArticleType Type { get; set; }

        [DataMember]
        public int State { get; set; }

        [DataMember]
        public Guid Creator { get; set; }

        [DataMember]
        public bool VisibleInSSP { get; set; }

        [DataMember]
        public Guid[] Categories { get; set; }

        [DataMember]
        public PropertyValue[] ExtraProperties { get; set; }
    }

    /// <summary>
    /// An email about an activity: the mail data plus the activity's type and object id.
    /// </summary>
    public class ActivityEmailInfo : EmailInfo
    {
        public ActivityEmailInfo(EmailInfo emailInfo, Guid typeId, Guid objectId)
        {
            Subject = emailInfo.Subject;
            MessageHTML = emailInfo.MessageHTML;
            ReplyMessage = emailInfo.ReplyMessage;
            SendersEmailAddress = emailInfo.SendersEmailAddress;
            EmailRecipients = emailInfo.EmailRecipients;
            Attachments = emailInfo.Attachments;
            SignatureId = emailInfo.SignatureId;
            SkipSplitting = emailInfo.SkipSplitting;
            TypeId = typeId;
            ObjectId = objectId;
        }

        public Guid TypeId { get; }

        public Guid ObjectId { get; }
    }
}
