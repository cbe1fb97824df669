namespace Valnonex.Common.Configuration
{
    /// <summary>
    /// A reader of global configuration sections, told apart from system readers by the factory.
    /// </summary>
    public interface IGlobalConfigurationReader : IConfigurationDataLayerReader
    {
    }
}
