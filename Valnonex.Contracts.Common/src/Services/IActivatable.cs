/*
 * A contract for components that expose a single parameterless Activate step.
 */
namespace Valnonex.Contracts.Common.Services
{
    public interface IActivatable
    {
        void Activate();
    }
}
