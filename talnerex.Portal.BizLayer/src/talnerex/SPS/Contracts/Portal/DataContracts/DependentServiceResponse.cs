using System.Runtime.Serialization;

namespace talnerex.SPS.Contracts.Portal.DataContracts
{
    /// <summary>
    /// Dependencies found for services about to be ordered: with installed services, with
    /// services in the shopping cart, and among the ordered services themselves.
    /// </summary>
    [DataContract]
    public class DependentServiceResponse
    {
        [DataMember]
        public MutualServicesInfo[] DependedByInstalled { get; set; }

        [DataMember]
        public MutualServicesInfo[] DependentByShoppingCart { get; set; }

        [DataMember]
        public MutualServicesInfo[] DependentMutually { get; set; }
    }
}
