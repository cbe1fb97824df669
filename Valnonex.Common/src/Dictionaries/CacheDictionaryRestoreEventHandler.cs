namespace Valnonex.Common.Dictionaries
{
    /// <summary>
    /// Handles the event that fires before the cached object is removed.
    /// </summary>
    /// <param name="sender">Eventsender</param>
    /// <param name="key">Dictionary key should be restored.</param>
    public delegate TValue CacheDictionaryRestoreEventHandler<in TKey, out TValue>(object sender, TKey key);
}
