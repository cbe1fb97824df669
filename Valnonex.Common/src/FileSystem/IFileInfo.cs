/*
 * Abstracts a file: name parts, size, read-only flag, existence and containing directory, plus
 * copying, moving and deleting. CopyTo returns the copy as an IFileInfo.
 */
using System.IO;

namespace Valnonex.Common.FileSystem
{
    public interface IFileInfo
    {
        string Name { get; }
        string FullName { get; }
        string DirectoryName { get; }
        string Extension { get; }
        bool IsReadOnly { get; }
        long Length { get; }
        bool Exists { get; }
        IDirectoryInfo Directory { get; }

        IFileInfo CopyTo(string destFileName);
        IFileInfo CopyTo(string destFileName, bool overwrite);
        void MoveTo(string destFileName);
        void Delete();
    }
}
