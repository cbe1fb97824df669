using System.Runtime.Serialization;

namespace Valnonex.Contracts.Platform.Data
{
    /// <summary>
    /// A file sent with a request; Data holds its content as Format says.
    /// </summary>
    [DataContract]
    public class FileAttachmentInfo
    {
        public enum FileAttachmentInfoFormat
        {
            String = 0,
            Base64 = 1
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public FileAttachmentInfoFormat Format { get; set; }
    }
}
