/*
 * Server-side feedback record: the client feedback fields plus customer, version, user id and
 * screenshot strings.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

[DataContract]
public class FeedbackServerInfo
{
    public FeedbackServerInfo()
    {
    }

    /// <summary>
    /// Copies only Application, Context, Rating and Description. Files is not carried over, and
    /// Customer, Version, UserObjectID and Screenshots stay unset for the caller to fill. A null
    /// info throws NullReferenceException.
    /// </summary>
    public FeedbackServerInfo(FeedbackInfo info)
    {
        Application = info.Application;
        Context = info.Context;
        Rating = info.Rating;
        Description = info.Description;
    }

    [DataMember]
    public string Customer { get; set; }

    [DataMember]
    public string Version { get; set; }

    [DataMember]
    public Guid UserObjectID { get; set; }

    [DataMember]
    public string Application { get; set; }

    [DataMember]
    public string Context { get; set; }

    [DataMember]
    public int Rating { get; set; }

    [DataMember]
    public string Description { get; set; }

    [DataMember]
    public string[] Screenshots { get; set; }
}
