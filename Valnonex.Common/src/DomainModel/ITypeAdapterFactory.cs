/*
 * Produces ITypeAdapter instances through its single Create method.
 */
namespace Valnonex.Common.DomainModel
{
    public interface ITypeAdapterFactory
    {
        ITypeAdapter Create();
    }
}
