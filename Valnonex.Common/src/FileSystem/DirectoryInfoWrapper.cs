/*
 * Adapts System.IO.DirectoryInfo to IDirectoryInfo by forwarding each member to the wrapped
 * instance. Any directories and files it returns are wrapped in turn as DirectoryInfoWrapper and
 * FileInfoWrapper, so callers only ever see the interfaces and never the System.IO types.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Valnonex.Common.FileSystem
{
    internal class DirectoryInfoWrapper : IDirectoryInfo
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DirectoryInfo _directoryInfo;

        public DirectoryInfoWrapper(DirectoryInfo info)
            => _directoryInfo = info;

        public string Name
            => _directoryInfo.Name;

        public string FullName
            => _directoryInfo.FullName;
        
        /// <summary>
        /// At a root DirectoryInfo.Parent is null, so this returns null instead of wrapping null.
        /// </summary>
        public IDirectoryInfo Parent
            => _directoryInfo.Parent != null ? new DirectoryInfoWrapper(_directoryInfo.Parent) : null;

        /// <summary>
        /// Each access builds a new wrapper, so two reads of Root are not reference-equal.
        /// </summary>
        public IDirectoryInfo Root
            => new DirectoryInfoWrapper(_directoryInfo.Root);

        public void Delete()
            => _directoryInfo.Delete();

        public bool Exists
            => _directoryInfo.Exists;

        public void MoveTo(string destDirName)
            => _directoryInfo.MoveTo(destDirName);

        /// <summary>
        /// Wrapping is deferred: Select only creates a wrapper as the caller enumerates each entry.
        /// </summary>
        public IEnumerable<IDirectoryInfo> EnumerateDirectories()
            => _directoryInfo.EnumerateDirectories().Select(di => new DirectoryInfoWrapper(di));

        public IEnumerable<IFileInfo> EnumerateFiles()
            => _directoryInfo.EnumerateFiles().Select(fi => new FileInfoWrapper(fi));

        /// <summary>
        /// Unlike the Enumerate methods, this reads and wraps the whole listing into an array at
        /// once.
        /// </summary>
        public IDirectoryInfo[] GetDirectories()
            => _directoryInfo.GetDirectories().Select(d => new DirectoryInfoWrapper(d)).ToArray();

        public IFileInfo[] GetFiles()
            => _directoryInfo.GetFiles().Select(f => new FileInfoWrapper(f)).ToArray();
    }
}
