using System;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Carries one operation's paths through the rewrite, the pre and post events and the action.
    /// SourceFileName is fixed; DestFileName may be replaced along the way.
    /// </summary>
    public class FileSystemEntityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the path of the file.
        /// </summary>
        public string SourceFileName { get; }

        /// <summary>
        /// Gets and sets the destination path.
        /// </summary>
        public string DestFileName { get; set; }

        /// <summary>
        /// DestFileName defaults to null. The destination rewrite handler gets that null when the
        /// caller leaves it out.
        /// </summary>
        public FileSystemEntityChangedEventArgs(string sourceFileName, string destFileName = null)
        {
            SourceFileName = sourceFileName;
            DestFileName = destFileName;
        }
    }
}
