/*
 * Wraps a new System.IO.DirectoryInfo for the given path as an IDirectoryInfo.
 */
using System.IO;

namespace Valnonex.Common.FileSystem
{
    internal class DirectoryInfoFactory : IDirectoryInfoFactory
    {
        public IDirectoryInfo New(string path)
            => new DirectoryInfoWrapper(new DirectoryInfo(path));
    }
}
