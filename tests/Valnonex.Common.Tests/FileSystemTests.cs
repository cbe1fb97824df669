/*
 * Exercises DirectoryWrapper through IDirectory in a fresh temp folder, with an
 * OnReplaceDestinationPath handler that appends 2 to each path; the folder is removed in finally.
 */
using System;
using System.IO;
using Valnonex.Common.FileSystem;
using Xunit;

namespace Valnonex.Common.Tests
{
    public class FileSystemTests
    {
        [Fact]
        public void DirectoryMoveAndDeleteUseTheRewrittenPath()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "source"));
            // The wrapper is created by name through reflection, with non-public constructors
            // allowed.
            var directory = (IDirectory)Activator.CreateInstance(typeof(FileSystemEntity).Assembly.GetType("Valnonex.Common.FileSystem.DirectoryWrapper"), true);
            ((FileSystemEntity)directory).OnReplaceDestinationPath += (sender, path) => path + "2";
            try
            {
                // Moving to target lands in target2, and deleting target removes target2, so both
                // calls pass the path through the handler.
                directory.Move(Path.Combine(root, "source"), Path.Combine(root, "target"));
                Assert.True(Directory.Exists(Path.Combine(root, "target2")));
                directory.Delete(Path.Combine(root, "target"), true);
                Assert.False(Directory.Exists(Path.Combine(root, "target2")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
