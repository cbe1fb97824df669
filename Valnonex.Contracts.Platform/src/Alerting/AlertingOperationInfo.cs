/*
 * Describes one alert to send: the descriptor to use, plus optional overrides for priority,
 * signature, disabled roles, extra recipients, parameters, affected objects, attachments and
 * culture. The constructor defaults ContentType to Html, and every array property starts null
 * rather than empty, so readers must check for null before iterating.
 */
using System;
using talnerex.SPS.Contracts.Alerting;

namespace Valnonex.Contracts.Platform.Alerting
{
    [Serializable]

    public class AlertingOperationInfo
    {
        public AlertingOperationInfo(string descriptorName)
        {
            DescriptorName = descriptorName;
            ContentType = MailContentType.Html;
        }
        public string DescriptorName { get; set; }

        public MailContentType ContentType { get; set; }

        public System.Net.Mail.MailPriority? MailPriority { get; set; }

        public Guid? SignatureId { get; set; }

        public Guid[] DisabledRoles { get; set; }

        public AlertRecipient[] AdditionalRecipients { get; set; }
        public AlertParameterInfo[] Parameters { get; set; }
        public AffectedObject[] AffectedObject { get; set; }
        public AttachmentInfo[] Attachments { get; set; }

        public MailCultureInfo Culture { get; set; }
    }
}
