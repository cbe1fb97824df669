/*
 * Contract for building file paths and service Uris for XAML components and their versions, and
 * for reading version attributes back from a workflow Uri. Directory methods take a base folder
 * and a ComponentType. ComponentType is a Flags enum, so a caller could pass combined values; how
 * those map to folders is left to the implementation. Uri methods take a server name, and some
 * overloads add a scheme and a relative address.
 */
using System;
using Valnonex.ServiceModel.Hosting;
using Valnonex.ServiceRepository.Contracts.DataContracts;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    public interface IComponentPathProvider
    {
        string GetBaseDirectoryForType(string baseFolder, ComponentType componentType);
        string GetBinDirectoryForType(string baseFolder, ComponentType componentType);
        string GetComponentFolderPath(string baseFolder, IXamlComponentHostingAttributes component);
        string GetXamlComponentSvcFilePath(string componentBaseFolder, IXamlComponentHostingAttributes component);
        Uri GetXamlComponentServiceUri(string serverName, IXamlComponentHostingAttributes component);
        /// <summary>
        /// This overload adds an explicit scheme and relative address; the shorter overload takes
        /// only the server name and component.
        /// </summary>
        Uri GetXamlComponentServiceUri(string serverName, string scheme, IXamlComponentHostingAttributes component, string relativeAddress);
        /// <summary>
        /// Goes the other way from the Uri builders: it takes a workflow Uri and returns
        /// version-level attributes.
        /// </summary>
        IXamlComponentVersionHostingAttributes GetXamlComponentInfoFromUri(Uri workflowUri);
        Uri GetServiceRelativeUri(string serverName, string relativeUrl);
        Uri GetServiceRelativeUri(string serverName, string scheme, string relativeUrl);
        string GetXamlComponentContentFileName(string componentBaseFolder, IXamlComponentVersionHostingAttributes componentVersion);
        string GetXamlComponentRelativeAddress(string componentBaseFolder, IXamlComponentVersionHostingAttributes componentVersion);
        Uri GetXamlComponentRelativeUri(IXamlComponentVersionHostingAttributes componentVersion);
        Uri GetXamlComponentRelativeUri(IXamlComponentHostingAttributes component);
        string GetXamlComponentVersionFileName(IXamlComponentVersionHostingAttributes version);
    }
}
