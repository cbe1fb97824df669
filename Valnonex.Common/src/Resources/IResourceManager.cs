/*
 * Fetches resource strings by key at type, assembly or global scope. Each scope has an overload
 * that takes format arguments.
 */
namespace Valnonex.Common.Resources
{
    public interface IResourceManager
    {
        string GetTypeString(string key);
        string GetTypeString(string key, params object[] args);

        string GetAsmString(string key);
        string GetAsmString(string key, params object[] args);
        string GetGlobalString(string key);
        string GetGlobalString(string key, params object[] args);
    }
}
