namespace Valnonex.Common.Dictionaries
{
    /// <summary>
    /// Handles the event that fires before the cached object is removed.
    /// </summary>
    /// <param name="sender">Eventsender</param>
    /// <param name="e">Element should be removed.</param>
    public delegate void CacheDictionaryChangeEventHandler<TKey, TValue>(object sender, CacheObservableChangeArgs<TKey, TValue> e);
}
