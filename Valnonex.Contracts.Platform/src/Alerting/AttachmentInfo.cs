using System;
using System.Net.Mail;

namespace Valnonex.Contracts.Platform.Alerting
{
    /// <summary>
    /// Attachment given either as a System.Net.Mail.Attachment or as a stored file ID; only one of
    /// the two is set.
    /// </summary>
    public class AttachmentInfo
    {
        /// <summary>
        /// Dispose defaults to true, so the caller hands ownership of the attachment over.
        /// </summary>
        public AttachmentInfo(Attachment mailAttachment, bool dispose = true)
        {
            MailAttachment = mailAttachment;
            Dispose = dispose;
        }

        /// <summary>
        /// In this form MailAttachment is null and Dispose is false.
        /// </summary>
        public AttachmentInfo(Guid fileId)
        {
            FileId = fileId;
        }

        /// <summary>
        /// An attachment
        /// </summary>
        public Attachment MailAttachment { get; private set; }

        /// <summary>
        /// Reference to an attachment stored in the DataStoreFile
        /// </summary>
        public Guid FileId { get; private set; }

        /// <summary>
        /// If true the mail attachment will be dispsed after sending
        /// </summary>
        public bool Dispose { get; set; }
    }
}
