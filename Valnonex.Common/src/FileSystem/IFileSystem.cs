namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// The file system abstraction handed out by IFileSystemProvider.
    /// </summary>
    public interface IFileSystem
    {
    }
}
