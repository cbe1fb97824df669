using System;
using System.Collections.Generic;
using System.IO;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Wrapper for handling directories
    /// </summary>
    [Serializable]
    class DirectoryWrapper : FileSystemEntity, IDirectory
    {
        #region Implementation of IDirectory

        /// <summary>
        /// Deletes an empty directory from the specified path.
        /// </summary>
        /// <param name="path">The name of the directory to remove.</param>
        public void Delete(string path) => OnRemoving(a => Directory.Delete(a.DestFileName), new FileSystemEntityChangedEventArgs(path, path));

        /// <summary>
        /// Deletes the specified directory and, if indicated, any subdirectories and files in the directory.
        /// </summary>
        /// <param name="path">The name of the directory to remove.</param>
        /// <param name="recursive">true to remove directories, subdirectories, and files in path; otherwise, false.</param>
        public void Delete(string path, bool recursive) => OnRemoving(a => Directory.Delete(a.DestFileName, recursive), new FileSystemEntityChangedEventArgs(path, path));

        /// <summary>
        /// Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        /// <param name="path">The directory to create.</param>
        /// <returns>A IDirectoryInfo object representing the newly created directory.</returns>
        public IDirectoryInfo CreateDirectory(string path)
        {
            // DirectoryInfo.Create does nothing if the directory already exists, so this also
            // returns a wrapper for a directory that was already there. It raises no pre or post
            // events and asks for no destination path rewrite, unlike Delete and Move.
            var directoryInfo = new DirectoryInfo(path);
            directoryInfo.Create();
            return new DirectoryInfoWrapper(directoryInfo);
        }

        /// <summary>
        /// Returns an enumerable collection of directory names in a specified path.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search.</param>
        /// <returns>An enumerable collection of directories in the path.</returns>
        public IEnumerable<string> EnumerateDirectories(string path) => Directory.EnumerateDirectories(path);

        /// <summary>
        /// Returns an enumerable collection of directory names that match a search pattern in a specified path.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search.</param>
        /// <param name="searchPattern">The search string to match against the names of directories in path. This parameter can contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks), but doesn't support regular expressions.</param>
        /// <returns>An enumerable collection of directories that match searchPattern in the path.</returns>
        public IEnumerable<string> EnumerateDirectories(string path, string searchPattern) => Directory.EnumerateDirectories(path, searchPattern);

        /// <summary>
        /// Returns an enumerable collection of file names in a specified path.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search.</param>
        /// <returns>An enumerable collection of the full names (including paths) for the files in the directory specified by path.</returns>
        public IEnumerable<string> EnumerateFiles(string path) => Directory.EnumerateFiles(path);

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. This parameter can contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks), but doesn't support regular expressions.</param>
        /// <returns>An enumerable collection of the full names (including paths) for the files in the directory specified by path and that match the specified search pattern.</returns>
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern) => Directory.EnumerateFiles(path, searchPattern);

        /// <summary>
        /// Returns an enumerable collection of file names that match a search pattern in a specified path.
        /// </summary>
        /// <param name="path">The relative or absolute path to the directory to search. This string is not case-sensitive.</param>
        /// <param name="searchPattern">The search string to match against the names of files in path. This parameter can contain a combination of valid literal path and wildcard (* and ?) characters (see Remarks), but doesn't support regular expressions.</param>
        /// <param name="searchOption">One of the enumeration values that specifies whether the search operation should include only the current directory or all subdirectories.</param>
        /// <returns>An enumerable collection of the full names (including paths) for the files in the directory specified by path and that match the specified search pattern and option.</returns>
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) => Directory.EnumerateFiles(path, searchPattern, searchOption);

        /// <summary>
        /// Determines whether the given path refers to an existing directory on disk.
        /// </summary>
        /// <param name="path">The path to test.</param>
        public bool Exists(string path) => Directory.Exists(path);

        /// <summary>
        /// Gets the current working directory of the application.
        /// </summary>
        public string GetCurrentDirectory() => Directory.GetCurrentDirectory();

        /// <summary>
        /// Gets the names of subdirectories in the specified directory.
        /// </summary>
        /// <param name="path">The path for which an array of subdirectory names is returned.</param>
        public string[] GetDirectories(string path) => Directory.GetDirectories(path);

        /// <summary>
        /// Gets the names of files in the specified directory
        /// </summary>
        public string[] GetFiles(string path) => Directory.GetFiles(path);

        /// <summary>
        /// Moves a file or a directory and its contents to a new location
        /// </summary>
        public void Move(string sourceDirName, string destDirName) => OnMoving(a => Directory.Move(a.SourceFileName, a.DestFileName), new FileSystemEntityChangedEventArgs(sourceDirName, destDirName));

        #endregion
    }
}
