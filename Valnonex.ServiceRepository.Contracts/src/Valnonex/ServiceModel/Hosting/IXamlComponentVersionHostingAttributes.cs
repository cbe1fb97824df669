namespace Valnonex.ServiceModel.Hosting
{
    /// <summary>Defines the hosting attributes of a component version</summary>
    public interface IXamlComponentVersionHostingAttributes : IXamlComponentHostingAttributes
    {
        /// <summary>
        /// Adds Version to the inherited Name and Type of a component.
        /// </summary>
        System.Version Version { get; set; }
    }
}
