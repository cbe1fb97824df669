using System.Collections;
using System.Collections.Generic;

namespace Valnonex.Common.Dictionaries
{
    /// <summary>
    /// Dictionary seen through the generic, read-only and non-generic dictionary interfaces at once.
    /// </summary>
    public interface ICacheObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IDictionary
    {
    }
}
