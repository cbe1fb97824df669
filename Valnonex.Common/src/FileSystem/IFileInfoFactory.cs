/*
 * Creates an IFileInfo for the given path string.
 */
namespace Valnonex.Common.FileSystem
{
    public interface IFileInfoFactory
    {
        IFileInfo New(string path);
    }

}
