using System;
using System.IO;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Wrapper class using the <see cref="File"/> class.
    /// </summary>
    [Serializable]
    class FileWrapper : FileSystemEntity, IFile
    {
        #region Implementation of IFile

        /// <summary>
        /// Copies an existing file to a new file.
        /// </summary>
        /// <param name="sourceFileName">The file to copy from.</param>
        /// <param name="destFileName">The name of the destination file. This cannot be a directory.</param>
        public void Copy(string sourceFileName, string destFileName) => OnCopying(a => File.Copy(a.SourceFileName, a.DestFileName), new FileSystemEntityChangedEventArgs(sourceFileName, destFileName));

        /// <summary>
        /// Copies an existing file to a new file. Overwriting a file of the same name is allowed.
        /// </summary>
        /// <param name="sourceFileName">The file to copy.</param>
        /// <param name="destFileName">The name of the destination file. This cannot be a directory.</param>
        /// <param name="overwrite">true if the destination file can be overwritten; otherwise, false.</param>
        public void Copy(string sourceFileName, string destFileName, bool overwrite) => OnCopying(a => File.Copy(a.SourceFileName, a.DestFileName, overwrite), new FileSystemEntityChangedEventArgs(sourceFileName, destFileName));

        /// <summary>
        /// Determines whether the specified sFile exists.
        /// </summary>
        /// <param name="path">The file to check.</param>
        public bool Exists(string path) => File.Exists(path);


        /// <summary>
        /// Deletes the specified sFile.
        /// </summary>
        /// <param name="path">The name of the sFile to be deleted. Wildcard characters are not supported.</param>
        public void Delete(string path) => OnRemoving(a => File.Delete(a.DestFileName), new FileSystemEntityChangedEventArgs(path, path));

        /// <summary>
        /// Opens a text sFile, reads all lines of the sFile, and then closes the sFile.
        /// </summary>
        /// <param name="path">The sFile to open for reading.</param>
        public string[] ReadAllLines(string path) => File.ReadAllLines(path);

        /// <summary>
        /// Writes the specified string to a sFile, overwriting the sFile if it already exists.
        /// </summary>
        /// <param name="path">The name of the sFile to write to.</param>
        /// <param name="contents">The contents of the sFile</param>
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        /// <summary>
        /// Moves a specified sFile to a new location, providing the option to specify a new sFile name.
        /// </summary>
        /// <param name="sourceFileName">The name of the sFile to move.</param>
        /// <param name="destFileName">The new path and name for the sFile.</param>
        public void Move(string sourceFileName, string destFileName)
        {
            // The static action reads both paths from the args, so a destination rewritten by the
            // handler or by a pre event takes effect.
            OnMoving(MoveFileAction, new FileSystemEntityChangedEventArgs(sourceFileName, destFileName));
        }

        /// <summary>
        /// Shared, stateless delegate, so each Move call does not allocate a new closure.
        /// </summary>
        private static readonly Action<FileSystemEntityChangedEventArgs> MoveFileAction = a =>
        {
            // File.Move fails if the target exists, so an existing destination file other than the
            // source is deleted first. This makes Move overwrite silently. The delete and the move are two separate
            // steps, so a failed move after the delete leaves neither file at the destination.
            if(File.Exists(a.DestFileName) && !string.Equals(Path.GetFullPath(a.SourceFileName), Path.GetFullPath(a.DestFileName), StringComparison.OrdinalIgnoreCase))
            File.Delete(a.DestFileName);
            File.Move(a.SourceFileName, a.DestFileName);
        };

        #endregion
    }
}
