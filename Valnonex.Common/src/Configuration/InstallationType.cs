/*
 * Names three deployment kinds: on-premise, cloud and container.
 */
namespace Valnonex.Common.Configuration
{
    public enum InstallationType
    {
        OnPremise, Cloud, Container
    }
}
