using System.IO;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Wrapper for <see cref="FileInfo"/> objects.
    /// </summary>
    class FileInfoFactory : IFileInfoFactory
    {
        #region Implementation of IFileInfoFactory

        /// <summary>
        /// Wraps a <see cref="FileInfo"/> instance.
        /// </summary>
        public IFileInfo New(string path) => new FileInfoWrapper(new FileInfo(path));

        #endregion
    }
}
