using System;
using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// A service that services being added to the cart require, with the target it is required
    /// for (Guid.Empty: none).
    /// </summary>
    [DataContract]
    public class RequiredServiceInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid TargetId { get; set; }
    }
}
