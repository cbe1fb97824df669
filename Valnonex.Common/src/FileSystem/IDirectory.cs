/*
 * Declares the directory side of the file system abstraction, with the names and overloads of
 * System.IO.Directory; implementations carry out the calls.
 */
using System.Collections.Generic;
using System.IO;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Directory operations; move and delete raise the entity events.
    /// </summary>
    public interface IDirectory : IFileSystemEntity
    {
        void Delete(string path);
        void Delete(string path, bool recursive);
        IDirectoryInfo CreateDirectory(string path);
        /// <summary>
        /// The Enumerate methods return sequences, while GetDirectories and GetFiles return arrays.
        /// </summary>
        IEnumerable<string> EnumerateDirectories(string path);
        IEnumerable<string> EnumerateDirectories(string path, string searchPattern);
        IEnumerable<string> EnumerateFiles(string path);
        IEnumerable<string> EnumerateFiles(string path, string searchPattern);
        /// <summary>
        /// SearchOption chooses the top folder alone or all its subfolders as well.
        /// </summary>
        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
        bool Exists(string path);
        string GetCurrentDirectory();
        string[] GetDirectories(string path);
        string[] GetFiles(string path);
        void Move(string sourceDirName, string destDirName);
    }
}
