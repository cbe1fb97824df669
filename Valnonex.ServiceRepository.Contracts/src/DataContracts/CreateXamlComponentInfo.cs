/*
 * Adds the id of an existing component, as FromComponentId, to the XAML registration fields.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class CreateXamlComponentInfo : RegisterXamlComponentInfo
    {
        [DataMember]
        public Guid FromComponentId { get; set; }
    }
}
