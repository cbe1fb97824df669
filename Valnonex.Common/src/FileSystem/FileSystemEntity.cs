using System;

namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// Base class for wrappers that raise pre and post events around copy, move and remove. For
    /// each operation the order is: rewrite the destination, run the pre event, run the action,
    /// then run the post event. If the action throws, the post event never runs.
    /// </summary>
    public class FileSystemEntity
    {
        #region Events

        /// <summary>
        /// Pre copy event handler.
        /// </summary>
        public event CopyEventHandler OnPreCopy;
        
        /// <summary>
        /// Post copy event handler.
        /// </summary>
        public event CopyEventHandler OnPostCopy;
        
        /// <summary>
        /// Pre move event handler.
        /// </summary>
        public event MoveEventHandler OnPreMove;
        
        /// <summary>
        /// Post move event handler.
        /// </summary>
        public event MoveEventHandler OnPostMove;
        
        /// <summary>
        /// Pre remove event handler.
        /// </summary>
        public event DeleteEventHandler OnPreRemove;
        
        /// <summary>
        /// Post remove event handler.
        /// </summary>
        public event DeleteEventHandler OnPostRemove;
        
        /// <summary>
        /// Destination path replacement event handler.
        /// </summary>
        public event ReplacePathEventHandler OnReplaceDestinationPath;

        #endregion

        #region Protected

        /// <summary>
        /// Performs an actions that represents a copy operation.
        /// </summary>
        /// <param name="action">Represents an action copying one file to another.</param>
        /// <param name="args">The arguments describing the operation.</param>
        protected void OnCopying(Action<FileSystemEntityChangedEventArgs> action, FileSystemEntityChangedEventArgs args)
        {
            // The rewrite runs before the pre event, so pre handlers, the action and post handlers
            // all see the rewritten destination. With more than one handler subscribed, only the
            // return value of the last one is kept.
            if(OnReplaceDestinationPath != null)
            args.DestFileName = OnReplaceDestinationPath(this, args.DestFileName);
            // Pre handlers get the same args object the action reads, so a handler that changes
            // DestFileName changes where the action writes.
            OnPreCopy?.Invoke(this, args);
            action(args);
            OnPostCopy?.Invoke(this, args);
        }

        /// <summary>
        /// Performs an actions that represents a move operation.
        /// </summary>
        /// <param name="action">Represents an action moving one file to another location.</param>
        /// <param name="args">The arguments describing the operation.</param>
        protected void OnMoving(Action<FileSystemEntityChangedEventArgs> action, FileSystemEntityChangedEventArgs args)
        {
            // Same order as OnCopying: rewrite first, so handlers and the action agree on the
            // destination.
            if(OnReplaceDestinationPath != null)
            args.DestFileName = OnReplaceDestinationPath(this, args.DestFileName);
            OnPreMove?.Invoke(this, args);
            action(args);
            OnPostMove?.Invoke(this, args);
        }

        /// <summary>
        /// Performs an actions that represents a remove operation.
        /// </summary>
        /// <param name="action">Represents an action removing a file or directory.</param>
        /// <param name="args">The arguments describing the operation.</param>
        protected void OnRemoving(Action<FileSystemEntityChangedEventArgs> action, FileSystemEntityChangedEventArgs args)
        {
            // Removal also passes through the destination rewrite. Callers set DestFileName to the
            // path being removed, so a rewrite can change which path gets deleted, if the action
            // reads DestFileName.
            if(OnReplaceDestinationPath != null)
            args.DestFileName = OnReplaceDestinationPath(this, args.DestFileName);
            OnPreRemove?.Invoke(this, args);
            action(args);
            OnPostRemove?.Invoke(this, args);
        }

        #endregion
    }
}
