/*
 * Takes a path and returns a string. OnReplaceDestinationPath uses this signature.
 */
namespace Valnonex.Common.FileSystem
{
    public delegate string ReplacePathEventHandler(object sender, string path);
}
