/*
 * Creates IRegistryEditor instances through its single Create method.
 */
namespace Valnonex.Common.OsRegistry
{
    public interface IRegistryEditorFactory
    {
        IRegistryEditor Create();
    }
}
