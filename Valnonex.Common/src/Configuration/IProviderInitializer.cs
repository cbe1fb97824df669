/*
 * Initializes a provider from a ConnectionConfig under a given configuration name.
 */
namespace Valnonex.Common.Configuration
{
    public interface IProviderInitializer
    {
        void Init(ConnectionConfig configuration, string configurationName);
    }
}
