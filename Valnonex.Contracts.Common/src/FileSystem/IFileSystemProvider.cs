/*
 * Hands out an IFileSystem instance through its single Get method.
 */
using Valnonex.Common.FileSystem;

namespace Valnonex.Contracts.Common.FileSystem
{
    public interface IFileSystemProvider
    {
        IFileSystem Get();
    }
}
