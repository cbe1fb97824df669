using System.Collections.Generic;
namespace talnerex.SPS.Utility.SessionManager
{
  /// <summary>
  /// Application-wide values of any type, all kept in one cached dictionary under the key
  /// "GlobalData".
  /// </summary>
  public class GlobalDataManager
  {
    public static T GetData<T>(string key)
    {
      object obj = CacheManager<Dictionary<string, object>, string, object>.GetValue("GlobalData", key);
      if (obj == null)
        return default (T);
      // Throws InvalidCastException when the stored value is not a T.
      return (T) obj;
    }

    public static T SetData<T>(string key, T globalData)
    {
      object obj = CacheManager<Dictionary<string, object>, string, object>.SetValue("GlobalData", key, (object) globalData);
      if (obj == null)
        return default (T);
      return (T) obj;
    }

    /// <summary>
    /// The expiration only applies if this call creates the shared "GlobalData" collection, and it
    /// then covers every key in it.
    /// </summary>
    public static T SetData<T>(string key, T globalData, int expiration)
    {
      object obj = CacheManager<Dictionary<string, object>, string, object>.SetValue("GlobalData", key, (object) globalData, expiration);
      if (obj == null)
        return default (T);
      return (T) obj;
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
