using System;

namespace Valnonex.Common.Dictionaries
{
    /// <summary>
    /// Describes one cache dictionary change: both the original string key and its translated key,
    /// the value, and the action.
    /// </summary>
    public class CacheObservableChangeArgs<TKey, TValue>
    {
        #region Properties

        /// <summary>
        /// Gets the original dictionary key.
        /// </summary>
        public string Key { get; }
        
        /// <summary>
        /// Gets the translated dictionary key.
        /// </summary>
        public TKey HashKey { get; }
        
        /// <summary>
        /// Gets the actual value associated with the key.
        /// </summary>
        public TValue Value { get; }
        
        /// <summary>
        /// Gets the action of the event.
        /// </summary>
        public CacheDictionaryChangeAction Action { get; }

        #endregion

        public CacheObservableChangeArgs(CacheDictionaryChangeAction action, string key, TKey hashKey, TValue value)
        {
            this.Action = action;
            this.Key = key;
            this.HashKey = hashKey;
            this.Value = value;
        }

    }
}
