/*
 * Creates an IDirectoryInfo for the given path string.
 */
namespace Valnonex.Common.FileSystem
{
    public interface IDirectoryInfoFactory
    {
        IDirectoryInfo New(string path);
    }
}
