using System.Diagnostics;
using System.IO;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// wrapper for file information
    /// </summary>
    class FileInfoWrapper : IFileInfo
    {
        /// <summary>
        /// Hidden from the debugger view so the wrapper's own members show the file's details.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FileInfo _fileInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileInfoWrapper(FileInfo info)
        {
            // The instance is stored as given, with no null check; every member then reads this
            // FileInfo and throws if it is null.
            _fileInfo = info;
        }

        #region Implementation of IFileInfo

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        public string Name => _fileInfo.Name;

        /// <summary>
        /// Gets the full path of the directory or file.
        /// </summary>
        public string FullName => _fileInfo.FullName;

        /// <summary>
        /// Gets a string representing the directory's full path.
        /// </summary>
        public string DirectoryName => _fileInfo.DirectoryName;

        /// <summary>
        /// Gets the string representing the extension part of the file.
        /// </summary>
        public string Extension => _fileInfo.Extension;

        /// <summary>
        /// Gets a value indicating whether a file exists.
        /// </summary>
        public bool Exists => _fileInfo.Exists;

        /// <summary>
        /// Gets a value indicating whether the current file is read only.
        /// </summary>
        public bool IsReadOnly => _fileInfo.IsReadOnly;

        /// <summary>
        /// Gets the size, in bytes, of the current file.
        /// </summary>
        public long Length => _fileInfo.Length;

        /// <summary>
        /// Gets an instance of the parent directory.
        /// </summary>
        public IDirectoryInfo Directory => new DirectoryInfoWrapper(_fileInfo.Directory);

        /// <summary>
        /// Copies an existing file to a new file.
        /// </summary>
        /// <param name="destFileName">The name of the new file to copy to.</param>
        public IFileInfo CopyTo(string destFileName) => new FileInfoWrapper(_fileInfo.CopyTo(destFileName));

        /// <summary>
        /// Copies an existing file to a new file, allowing the overwriting of an existing file.
        /// </summary>
        /// <param name="destFileName">The name of the new file to copy to.</param>
        /// <param name="overwrite">true to allow an existing file to be overwritten; otherwise, false.</param>
        public IFileInfo CopyTo(string destFileName, bool overwrite) => new FileInfoWrapper(_fileInfo.CopyTo(destFileName, overwrite));

        /// <summary>
        /// Moves a specified file to a new location, providing the option to specify a new file name.
        /// </summary>
        /// <param name="destFileName">The new path and name for the file.</param>
        public void MoveTo(string destFileName) => _fileInfo.MoveTo(destFileName);

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        public void Delete() => _fileInfo.Delete();

        #endregion
    }
}
