/*
 * Keeps one dictionary of type H per collection key in the ASP.NET application cache, shared by
 * all requests, and reads and writes entries inside it. The first write creates and inserts the
 * dictionary with an optional sliding expiration in minutes, NotRemovable priority and an optional
 * removal callback, so the whole collection expires as a unit. A static lock serializes the
 * per-entry operations, while GetCollection, SetCollection and Clear act on the cache directly
 * without taking it.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
namespace talnerex.SPS.Utility.SessionManager
{
  public class CacheManager<H, K, V>
    where H : IDictionary<K, V>, new()
  {
    /// <summary>
    /// Static fields exist per closed generic type, so each combination of H, K and V has its own
    /// lock.
    /// </summary>
    private static readonly object _padlock = new object();

    public static V GetValue(string collectionKey, K key)
    {
      lock (CacheManager<H, K, V>._padlock)
      {
        H collection = (H) HttpRuntime.Cache[collectionKey];
        // A missing collection, a missing key and a stored default all return default(V), so
        // callers cannot tell them apart.
        if (collection == null || !collection.ContainsKey(key))
          return default (V);
        return collection[key];
      }
    }

    public static H GetCollection(string collectionKey)
    {
      return (H) HttpRuntime.Cache[collectionKey];
    }

    public static H SetCollection(string collectionKey, H collection)
    {
      // The indexer stores the collection with no expiration or callback, replacing any earlier
      // entry.
      HttpRuntime.Cache[collectionKey] = collection;
      return collection;
    }

    public static V SetValue(string collectionKey, K key, V value)
    {
      return CacheManager<H, K, V>.SetValueInternal(collectionKey, key, value);
    }

    public static V SetValue(string collectionKey, K key, V value, int expiration)
    {
      // expiration is a sliding window in minutes and applies only if this call creates the
      // collection.
      return CacheManager<H, K, V>.SetValueInternal(collectionKey, key, value, new int?(expiration));
    }

    public static V SetValue(string collectionKey, K key, V value, int expiration, CacheItemRemovedCallback removedCallback)
    {
      return CacheManager<H, K, V>.SetValueInternal(collectionKey, key, value, new int?(expiration), removedCallback);
    }

    private static V SetValueInternal(string collectionKey, K key, V value, int? expiration = null, CacheItemRemovedCallback removedCallback = null)
    {
      lock (CacheManager<H, K, V>._padlock)
      {
        H instance = (H) HttpRuntime.Cache[collectionKey];
        if (instance == null)
        {
          instance = new H();
          // Expiration and callback are fixed when the collection is created; later calls with
          // other values do not change them.
          HttpRuntime.Cache.Insert(collectionKey, instance, null, Cache.NoAbsoluteExpiration, expiration.HasValue ? System.TimeSpan.FromMinutes(expiration.Value) : Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, removedCallback);
        }
        // Writes only when the key is missing or the stored value differs by Equals; storing null
        // over 5 writes, while storing 5 over 5 does not.
        if (!instance.ContainsKey(key) || (instance[key] == null && value != null) || (instance[key] != null && !instance[key].Equals(value)))
          instance[key] = value;
      }
      return value;
    }

    public static bool Delete(string collectionKey, K key)
    {
      H collection = (H) HttpRuntime.Cache[collectionKey];
      lock (CacheManager<H, K, V>._padlock)
      {
        if (collection != null && collection.ContainsKey(key))
          return collection.Remove(key);
      }
      return false;
    }

    public static void Clear(string collectionKey)
    {
      // Drops the whole collection, which fires the removal callback given at creation, if any.
      HttpRuntime.Cache.Remove(collectionKey);
    }

    public static bool ContainsKey(string collectionKey, K key)
    {
      lock (CacheManager<H, K, V>._padlock)
      {
        H collection = (H) HttpRuntime.Cache[collectionKey];
        if (collection == null)
          return false;
        return collection.ContainsKey(key);
      }
    }
  }
}
