/*
 * Typed facade that stores values of any type under the single application-cache collection
 * "GlobalData", a Dictionary<string, object>. Entries are therefore shared by every session, and
 * reads cast them back to the requested type.
 */
using System.Collections.Generic;
namespace talnerex.SPS.Utility.SessionManager
{
  public class GlobalDataManager
  {
    public static T GetData<T>(string key)
    {
      // A missing key and a stored null both give default(T); a stored value of another type makes
      // the cast throw InvalidCastException.
      object storedValue = CacheManager<Dictionary<string, object>, string, object>.GetValue("GlobalData", key);
      if (storedValue == null)
        return default (T);
      return (T) storedValue;
    }

    public static T SetData<T>(string key, T globalData)
    {
      object storedValue = CacheManager<Dictionary<string, object>, string, object>.SetValue("GlobalData", key, globalData);
      if (storedValue == null)
        return default (T);
      return (T) storedValue;
    }

    public static T SetData<T>(string key, T globalData, int expiration)
    {
      // The expiration in minutes applies only if this write creates the GlobalData collection,
      // and it then expires every entry together.
      object storedValue = CacheManager<Dictionary<string, object>, string, object>.SetValue("GlobalData", key, globalData, expiration);
      if (storedValue == null)
        return default (T);
      return (T) storedValue;
    }

    public static bool ClearData(string key)
    {
      return CacheManager<Dictionary<string, object>, string, object>.Delete("GlobalData", key);
    }

    public static bool ContainsKey(string key)
    {
      return CacheManager<Dictionary<string, object>, string, object>.ContainsKey("GlobalData", key);
    }
  }
}
