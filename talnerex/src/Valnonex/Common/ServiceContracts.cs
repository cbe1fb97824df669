namespace Valnonex.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Base of every request to the deployment server (V12 and V14 SP1 contracts alike); the
    /// wrappers put the session of the connection into it before each call.
    /// </summary>
    [DataContract]
    public partial class RequestBase
    {
        [DataMember]
        public SessionContext SessionContext { get; set; }
    }

    /// <summary>
    /// Base of every response: the status of the call and, when it failed, the reason.
    /// </summary>
    [DataContract]
    public partial class ResponseBase
    {
        [DataMember]
        public ResponseStatusCode StatusCode { get; set; }
        [DataMember]
        public string FaultReason { get; set; }
    }

    /// <summary>
    /// A request for one page of a list: the rows after LastID, at most MaxRows of them.
    /// </summary>
    [DataContract]
    public partial class SeqableRequest : RequestBase
    {
        [DataMember]
        public int LastID { get; set; }
        [DataMember]
        public int MaxRows { get; set; }
    }

    /// <summary>
    /// One page of a list: the ID of its last row, the cursor for the next page, and the number of rows in it.
    /// </summary>
    [DataContract]
    public partial class SeqableResponse : ResponseBase
    {
        [DataMember]
        public int LastID { get; set; }
        [DataMember]
        public int FetchedRows { get; set; }
    }

    [DataContract]
    public partial class SessionContext
    {
        [DataMember]
        public string Token { get; set; }
        [DataMember]
        public Subscriber Subscriber { get; set; }
    }

    [DataContract]
    public partial class Subscriber
    {
        [DataMember]
        public string SubscriberIdentifier { get; set; }
    }

    [DataContract]
    public partial class Credentials
    {
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string Domain { get; set; }
    }

    /// <summary>
    /// Detail of the faults that the V12 services declare.
    /// </summary>
    [DataContract]
    public partial class ServiceFault
    {
        [DataMember]
        public int FaultID { get; set; }
        [DataMember]
        public string Message { get; set; }
    }
}
