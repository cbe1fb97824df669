using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// Attachment stored in the database for an object.
    /// </summary>
    [DataContract]
    public class DatabaseAttachmentInfo : AttachmentInfo
    {
    }
}
