/*
 * Abstracts a directory: its names, parent and root, and whether it exists. Child files and
 * directories come as arrays or as enumerables, and the directory can be deleted or moved.
 */
using System.Collections.Generic;

namespace Valnonex.Common.FileSystem
{
    public interface IDirectoryInfo
    {
        string Name { get; }
        string FullName { get; }
        IDirectoryInfo Parent { get; }
        IDirectoryInfo Root { get; }

        bool Exists { get; }

        IFileInfo[] GetFiles();
        IDirectoryInfo[] GetDirectories();

        IEnumerable<IFileInfo> EnumerateFiles();
        IEnumerable<IDirectoryInfo> EnumerateDirectories();

        void Delete();
        void MoveTo(string destDirName);
    }
}
