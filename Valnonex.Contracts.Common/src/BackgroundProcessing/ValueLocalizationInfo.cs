using System;
using System.Reflection;

namespace Valnonex.Contracts.Common.BackgroundProcessing
{
    /// <summary>
    /// DTO for moving relative resource key definitions between client and server.
    /// </summary>
    public sealed class ValueLocalizationInfo
    {
        /// <summary>
        /// Name of the resource assembly, used to build the resource file name.
        /// </summary>
        public string AssemblyName { get; }

        /// <summary>
        /// Realtive resource key.
        /// e.g. "AzureAD_UpdatingSettings".
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Optional string format arguments.
        /// </summary>
        public string[] Arguments { get; }

        /// <summary>
        /// Required ctor.
        /// </summary>
        /// <param name="resourceAssembly">
        /// The assembly defines the target resources.
        /// The assemny name is used to build the correct resource file name (by combining with the Key member).
        /// </param>
        /// <param name="resourceKey">
        /// The relative resource key used to build whole resource key for the defined assembly-resource.
        /// </param>
        public ValueLocalizationInfo(Assembly resourceAssembly, string resourceKey)
            : this(resourceAssembly, resourceKey, null)
        {
        }

        /// <summary>
        /// Optional ctor.
        /// </summary>
        /// <param name="resourceAssembly">
        /// The assembly defines the target resources.
        /// The assemny name is used to build the correct resource file name (by combining with the Key member).
        /// </param>
        /// <param name="resourceKey">
        /// The relative resource key used to build whole resource key for the defined assembly-resource.
        /// </param>
        /// <param name="arguments">
        /// Optional string format markups.
        /// </param>
        public ValueLocalizationInfo(Assembly resourceAssembly, string resourceKey, string[] arguments)
        {
            // Both the assembly and a non-blank key are required; missing ones throw at
            // construction.
            if (resourceAssembly == null)
            {
                throw new ArgumentNullException("resourceAssembly");
            }

            if (string.IsNullOrWhiteSpace(resourceKey))
            {
                throw new ArgumentException("resourceKey");
            }

            // Only the simple assembly name is kept, e.g. "Foo.Bar" rather than the full display
            // name.
            AssemblyName = resourceAssembly.GetName().Name;
            Key = resourceKey;
            // May be null when no format arguments are given.
            Arguments = arguments;
        }
    }
}
