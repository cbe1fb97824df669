/*
 * Feedback from a client: application and context strings, an integer rating, a description and
 * attached files. FeedbackServerInfo copies all of it except the files.
 */
using System.Runtime.Serialization;
using Valnonex.Contracts.Platform.Data;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class FeedbackInfo
{
    [DataMember]
    public string Application { get; set; }

    [DataMember]
    public string Context { get; set; }

    [DataMember]
    public int Rating { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public FileAttachmentInfo[] Files { get; set; }
}
