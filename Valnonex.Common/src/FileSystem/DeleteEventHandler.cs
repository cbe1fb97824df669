/*
 * Signature of the OnPreRemove and OnPostRemove events on IFileSystemEntity.
 */
namespace Valnonex.Common.FileSystem
{
    public delegate void DeleteEventHandler(object sender, FileSystemEntityChangedEventArgs e);
}
