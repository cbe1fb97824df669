namespace Valnonex.ServiceModel.Hosting
{
    using Valnonex.ServiceRepository.Contracts.DataContracts;

    /// <summary>Defines the hosting attributes of a component</summary>
    public interface IXamlComponentHostingAttributes
    {
        /// <summary>
        /// Name and Type are shared by all three hosting and discovery types.
        /// </summary>
        string Name { get; set; }

        ComponentType Type { get; set; }
    }
}
