using System;
namespace Valnonex.Workflows.Contracts
{
    /// <summary>
    /// Descriptor of workflow component
    /// </summary>
    public interface IWorkflowComponentDescriptor
    {
        /// <summary>
        /// Id of component
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Name of component
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Type of component
        /// </summary>
        ComponentType ComponentType { get; set; }

        /// <summary>
        /// VersionId of component
        /// </summary>
        Guid VersionId { get; set; }

        /// <summary>
        /// Short version property, used for regular workflows, where root VersionId = SqlHost.Version
        /// </summary>
        System.Version Version { get; set; }
    }
}
