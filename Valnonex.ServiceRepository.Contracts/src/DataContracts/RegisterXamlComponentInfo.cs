/*
 * Adds a component type to the XAML component details used when registering a component.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class RegisterXamlComponentInfo : XamlComponentDetails
    {
        [DataMember]
        public ComponentType Type { get; set; }
    }
}
