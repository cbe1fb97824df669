/*
 * Four change kinds for cache dictionaries: add, remove, replace and reset.
 */
namespace Valnonex.Common.Dictionaries
{
    public enum CacheDictionaryChangeAction
    {
        Add,
        Remove,
        Replace,
        Reset
    }
}
