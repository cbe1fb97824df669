/*
 * Submits a new version of a XAML component. It carries the component id, the XAML and diagram
 * text, a major-version flag and a comment.
 */
using Valnonex.ServiceRepository.Contracts.DataContracts;
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    /// <summary>
    /// This contract's serialized elements use the namespace given here, not the default namespace
    /// derived from the CLR namespace.
    /// </summary>
    [DataContract(Namespace = "http://services.example/Services/ServiceRepository/v1")]
    public class RegisterXamlComponentVersionInfo
    {
        [DataMember]
        public Guid ComponentId { get; set; }

        [DataMember]
        public String Xaml { get; set; }

        [DataMember]
        public String Diagram { get; set; }

        [DataMember]
        public bool IsMajorVersion { get; set; }

        [DataMember]
        public String Comment { get; set; }       
    }
}
