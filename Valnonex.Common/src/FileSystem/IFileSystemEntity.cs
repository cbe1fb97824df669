/*
 * Declares pre and post events for copy, move and remove, plus a hook whose handler returns a
 * replacement destination path.
 */
namespace Valnonex.Common.FileSystem
{
    public interface IFileSystemEntity
    {
        event CopyEventHandler OnPreCopy;
        event CopyEventHandler OnPostCopy;

        event MoveEventHandler OnPreMove;
        event MoveEventHandler OnPostMove;

        event DeleteEventHandler OnPreRemove;
        event DeleteEventHandler OnPostRemove;

        event ReplacePathEventHandler OnReplaceDestinationPath;
    }
}
