using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceCatalog.Contracts.DataContracts
{
    /// <summary>
    /// Who decides an approval: objects given by ID, and ASQL expressions that the service evaluates
    /// on each booking (filter expressions narrowed by one where expression).
    /// </summary>
    [DataContract]
    public class DecisionMakersDescriptor
    {
        [DataMember]
        public Guid[] ObjectIds { get; set; }

        [DataMember]
        public string[] AsqlFilterExpression { get; set; }

        [DataMember]
        public string AsqlWhereExpression { get; set; }
    }
}
