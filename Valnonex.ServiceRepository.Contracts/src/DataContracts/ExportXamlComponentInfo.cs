/*
 * Extends the XAML registration data for export. It adds the component Id, a localized
 * visual-group resource set and a localized set of version resources.
 */
using System;
using System.Runtime.Serialization;

namespace Valnonex.ServiceRepository.Contracts.DataContracts
{
    [DataContract]
    public class ExportXamlComponentInfo : RegisterXamlComponentInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public WorkflowVisualStepLocalizedResourceSet VisualGroupInfo { get; set; }

        [DataMember]
        public XamlComponentVersionLocalizedResourceSet Resources { get; set; }
    }
}
