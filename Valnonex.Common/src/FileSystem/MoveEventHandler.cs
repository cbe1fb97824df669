/*
 * Signature of the OnPreMove and OnPostMove events on IFileSystemEntity.
 */
namespace Valnonex.Common.FileSystem
{
    public delegate void MoveEventHandler(object sender, FileSystemEntityChangedEventArgs e);
}
