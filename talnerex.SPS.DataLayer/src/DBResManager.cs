using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Diagnostics;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// Custom Strings Table -> Resource Connection
    /// </summary>
    public class DBResManager
    {
        private const string ClassName = "SPSCustomStringsClass";
        /// <summary>
        /// Keyed by UI culture LCID and object ID. A null value is cached to mean "no strings for
        /// this object in this language", so the database is not asked again until the cache is
        /// invalidated.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Dictionary<string, string>> _resCache = new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Provides information from the custom string table
        /// </summary>
        /// <param name="objectID">Guid of the object</param>
        /// <param name="resKey"> Key by which information will be retrieved</param>
        public static string GetCustomString(Guid objectID, string resKey)
        {
            var cacheKey = BuildCacheKey(objectID);

            // Load resource bundle
            Dictionary<string, string> bundle;
            // This first read takes no lock, so a miss is checked again under the lock before
            // loading. That keeps two threads from both loading the bundle from the database.
            if (!_resCache.TryGetValue(cacheKey, out bundle))
            {
                lock (_resCache)
                {
                    // Load resource bundle on demand when cache double checked
                    if (!_resCache.TryGetValue(cacheKey, out bundle))
                    {
                        bundle = LoadGroup(objectID);
                        // null means that the bundle for the requested group has not been found in DB
                        // therefore it is better to cache it as null
                        _resCache.TryAdd(cacheKey, bundle);
                    }
                }
            }
            
            // resource string successfully found?
            if (bundle != null && bundle.TryGetValue(resKey, out var value))
            {
                // yes => return it
                return value;
            }

            // no => trace it and return substitution
            Trace.WriteLine(String.Format("Custom resource '{0}' (object ID = '{1}') hasn't been found in the database.", resKey, objectID), "RES");
            // Missing keys come back as a visible placeholder rather than null. For example, key
            // "Title" gives "[?:Title]".
            return string.Format("[?:{0}]", resKey);
        }

        /// <summary>
        /// Erases the cache with custom string tables. Call this method when custom strings got updated in the DB.
        /// </summary>
        public static void InvalidateCustomCache()
        {
            // Clears every object and every language. The next lookup for each key reloads it from
            // the database.
            lock (_resCache)
            {
                _resCache.Clear();
            }
        }

        /// <summary>
        /// Erases the cache only for the specified object. Call this method when custom strings got updated in the DB.
        /// </summary>
        /// <param name="objectID">ID of an object for which cache should be erased</param>
        public static void InvalidateCustomCache(Guid objectID)
        {
            lock (_resCache)
            {
                // The key uses the calling thread's current UI culture, so this removes the entry
                // for one language only.
                var cacheKey = BuildCacheKey(objectID);
                if (_resCache.ContainsKey(cacheKey))
                {
                    _resCache.TryRemove(cacheKey, out _);
                }
            }
        }
        
        /// <summary>
        /// Loads custom strings bundle for the object from the DB.
        /// </summary>
        /// <param name="objectID"></param>
        /// <returns>Custom strings bundle or null if no strings have been established for the object.</returns>
        private static Dictionary<string, string> LoadGroup(Guid objectID)
        {
            // Reads only Key and Value. The type-ID helper column and the security columns are
            // suppressed, and the request runs unsecured.
            var fragmentRequest = new FragmentRequestBase(ClassName, ColumnSelectOption.List, "Key, Value");
            fragmentRequest.SuppressTypeIDHelperColumn = true;
            fragmentRequest.SuppressSecurityColumns = true;
            fragmentRequest.IsSecured = IsSecured.Unsecured;
            fragmentRequest.Where = String.Format("[Expression-ObjectID] = '{0}'", objectID);
            fragmentRequest.Load();

            // Lookups by key ignore case. If two rows differ only in case, the later row wins.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var dataTable = fragmentRequest.DataSet.Tables[fragmentRequest.SelectTableName];
            foreach (DataRow record in dataTable.Rows)
            {
                // Rows with a null or empty key are skipped. A null Value is still stored, and
                // GetCustomString returns it as found.
                var key = record.IsNull("Key") ? null : (string)record["Key"];
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                result[key] = record.IsNull("Value") ? null : (string)record["Value"];
            }
            // An empty result becomes null, so the caller caches the "not found" state.
            return result.Count > 0 ? result : null;
        }
        
        /// <summary>
        /// Builds a key from a language ID and an object ID for unique identification of a custom strings bundle.
        /// </summary>
        private static string BuildCacheKey(Guid objectID)
        {
            // Example: an LCID of 1031 gives "1031|" followed by the object GUID.
            return $"{Thread.CurrentThread.CurrentUICulture.LCID}|{objectID}";
        }
    }
}
