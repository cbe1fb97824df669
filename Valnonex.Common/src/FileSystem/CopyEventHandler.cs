/*
 * Signature of the OnPreCopy and OnPostCopy events on IFileSystemEntity.
 */
namespace Valnonex.Common.FileSystem
{
    public delegate void CopyEventHandler(object sender, FileSystemEntityChangedEventArgs e);
}
