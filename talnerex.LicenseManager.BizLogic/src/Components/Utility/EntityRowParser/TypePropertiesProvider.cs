/*
 * Caches, per type, its public properties keyed by lowercased name, so reflection on a type
 * happens once. The cache key is the type's full name, and the single lock covers both the lookup
 * and the insert. Every caller for the same type gets the same dictionary instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser
{
    internal class TypePropertiesProvider
    {
        /// <summary>
        /// A plain Dictionary guarded by a lock, so concurrent first calls do not clash on Add.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, PropertyInfo>> TypeProperties =
            new Dictionary<string, Dictionary<string, PropertyInfo>>();

        internal static Dictionary<string, PropertyInfo> GetTypeProperties<T>()
        {
            var key = typeof(T).FullName;
            Dictionary<string, PropertyInfo> cachedProperties;

            lock (TypeProperties)
            {
                if (TypeProperties.TryGetValue(key, out cachedProperties))
                {
                    return cachedProperties;
                }

                // Lowercasing lets callers match names without regard to case, but two properties
                // differing only in case, such as "Id" and "ID", make ToDictionary throw, and
                // nothing is cached.
                var propertyDictionary =
                    typeof(T).GetProperties().ToDictionary(x => x.Name.ToLower(), y => y);

                TypeProperties.Add(key, propertyDictionary);

                return propertyDictionary;
            }
        }
    }
}
