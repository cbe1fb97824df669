/*
 * Carries component descriptions used for hosting. All three classes expose the Name and Type
 * required by IXamlComponentHostingAttributes, and HostingComponent groups its
 * HostingComponentVersion entries in Versions.
 */
namespace Valnonex.ServiceRepository.Contracts.Components.Hosting
{
    using System;
    using System.Runtime.Serialization;

    using Valnonex.ServiceModel.Hosting;
    using Valnonex.ServiceRepository.Contracts.DataContracts;

    /// <summary>
    /// Describes one component's endpoint: its contract type name, relative and absolute addresses,
    /// binding and scheme. Unlike the two classes below, it carries no DataContract attribute.
    /// </summary>
    public class DiscoveryComponentInfo : IXamlComponentHostingAttributes
    {
        public string Name { get; set; }

        public ComponentType Type { get; set; }

        public string ContractTypeName { get; set; }

        public string RelativeAddress { get; set; }

        public Uri EndPointAddress { get; set; }

        public bool IsWorkflow { get; set; }

        public string Binding { get; set; }

        public string Scheme { get; set; }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Its DataMember properties make up the serialized shape. It also implements the version
    /// hosting interface, which adds Version to Name and Type.
    /// </summary>
    [DataContract]
    public class HostingComponentVersion : IXamlComponentVersionHostingAttributes, IXamlComponentHostingAttributes
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public ComponentType Type { get; set; }

        [DataMember]
        public System.Version Version { get; set; }

        [DataMember]
        public Guid VersionId { get; set; }
    }

    [DataContract]
    public class HostingComponent : IXamlComponentHostingAttributes
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public ComponentType Type { get; set; }

        /// <summary>
        /// Nothing in this class ties each entry's Id, Name or Type to this component's own values.
        /// </summary>
        [DataMember]
        public HostingComponentVersion[] Versions { get; set; }
    }
}
