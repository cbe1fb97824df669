using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Thin pass-through to DirectoryInfo; every member forwards to it.
    /// </summary>
    internal class DirectoryInfoWrapper : IDirectoryInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DirectoryInfo bg;

        public DirectoryInfoWrapper(DirectoryInfo info)
            => bg = info;

        public string Name
            => bg.Name;

        public string FullName
            => bg.FullName;
        
        /// <summary>
        /// Null at the root, matching DirectoryInfo.Parent.
        /// </summary>
        public IDirectoryInfo Parent
            => bg.Parent != null ? new DirectoryInfoWrapper(bg.Parent) : null;

        public IDirectoryInfo Root
            => new DirectoryInfoWrapper(bg.Root);

        /// <summary>
        /// Deletes only an empty directory, since the non-recursive overload is used.
        /// </summary>
        public void Delete()
            => bg.Delete();

        public bool Exists
            => bg.Exists;

        public void MoveTo(string destDirName)
            => bg.MoveTo(destDirName);

        /// <summary>
        /// Lazy: wrappers are made while enumerating, so IO errors can surface during iteration.
        /// </summary>
        public IEnumerable<IDirectoryInfo> EnumerateDirectories()
            => bg.EnumerateDirectories().Select(di => new DirectoryInfoWrapper(di));

        public IEnumerable<IFileInfo> EnumerateFiles()
            => bg.EnumerateFiles().Select(fi => new FileInfoWrapper(fi));

        /// <summary>
        /// Eager: the whole listing is read and wrapped before returning.
        /// </summary>
        public IDirectoryInfo[] GetDirectories()
            => bg.GetDirectories().Select(d => new DirectoryInfoWrapper(d)).ToArray();

        public IFileInfo[] GetFiles()
            => bg.GetFiles().Select(f => new FileInfoWrapper(f)).ToArray();
    }
}
