/*
 * Adds the component's own Id to the binary registration fields used for export.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ExportBinaryComponentInfo : RegisterBinaryComponentInfo
    {
        [DataMember]
        public Guid Id { get; set; }
    }
}
