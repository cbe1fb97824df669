/*
 * Wraps a single string as the localization value of a resource.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class StringResourceLocalization
    {
        [DataMember]
        public String Value { get; set; }
    }
}
