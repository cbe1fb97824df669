using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Outcome of a portal operation that reports failure instead of throwing: Failed and the
    /// error's message.
    /// </summary>
    [DataContract]
    public class ResultInfo
    {
        [DataMember]
        public bool Failed { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
