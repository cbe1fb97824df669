namespace Valnonex.Common.FileSystem
{
    /// <summary>
    /// File operations; copy, move and delete raise the entity events.
    /// </summary>
    public interface IFile : IFileSystemEntity
    {
        void Copy(string sourceFileName, string destFileName);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
        bool Exists(string path);
        void Delete(string path);
        string[] ReadAllLines(string path);
        void WriteAllText(string path, string contents);
        void Move(string sourceFileName, string destFileName);
    }
}
