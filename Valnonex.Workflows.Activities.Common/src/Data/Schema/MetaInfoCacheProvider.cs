/*
 * Serves configuration items and data definitions from two static caches shared by all instances,
 * and asks the schema service only on a miss. One lock guards both caches. A timer checks the
 * service's schema date immediately and then every 120000 ms (two minutes); a date that differs
 * from the cached version clears both caches together. Items fetched on a miss carry their own
 * version, which runs the same check.
 */
using System;
using System.Threading;

using Valnonex.Contracts.Platform.Schema.DataContracts;
using Valnonex.Contracts.Platform.Schema.ServiceContracts;
using Valnonex.Services.Client;


namespace Valnonex.Workflows.Activities.Common.Data.Schema
{
    internal class MetaInfoCacheProvider
    {
        private static readonly MetaInfoCache<SchemaConfigurationItem> _cacheCi =
            new MetaInfoCache<SchemaConfigurationItem>();

        private static readonly MetaInfoCache<SchemaDataDefinition> _cacheDd = new MetaInfoCache<SchemaDataDefinition>();
        private static readonly object _lock = new object();

        /// <summary>
        /// The static field keeps the timer referenced; a due time of zero runs the first check at
        /// once.
        /// </summary>
        private static Timer _checkVersionTimer =
            new Timer(TimedVersionCheck, null, (int)TimeSpan.Zero.TotalMilliseconds, 120000);

        public SchemaConfigurationItem GetConfigurationItemById(Guid id)
        {
            return this.GetItem(id, _cacheCi,
                s => s.GetConfigurationItemById(id.ToString()));
        }

        public SchemaConfigurationItem GetConfigurationItemByName(string name)
        {
            return this.GetItem(name, _cacheCi,
                s => s.GetConfigurationItemByName(name));
        }

        public SchemaDataDefinition GetDataDefinitionById(Guid id)
        {
            return this.GetItem(id, _cacheDd,
                s => s.GetDataDefinitionById(id.ToString()));
        }

        public SchemaDataDefinition GetDataDefinitionByName(string name)
        {
            return this.GetItem(name, _cacheDd,
                s => s.GetDataDefinitionByName(name));
        }

        private static void TimedVersionCheck(object o)
        {
            try
            {
                var version = GenericServiceFactory.ExecuteRest<ISchemaMetaData, DateTime>(
                    s => s.GetSchemaVersionDate());
                CheckCacheVersion(version);
            }
            catch
            {
                // ignored, don't care. Keep old cache until next version check. Or maybe never, if the service keeps dying.
            }
        }

        private TResult GetItem<TKey, TResult>(TKey key, MetaInfoCache<TResult> cache,
            Func<ISchemaMetaData, TResult> requester) where TResult : SchemaEntryVersion
        {
            TResult result;

            lock (_lock)
            {
                if (cache.TryGetItem(key, out result))
                {
                    return result;
                }
            }

            // The service call runs outside the lock, so a slow request does not block cache hits
            // on other threads.
            var item = GenericServiceFactory.ExecuteRest<ISchemaMetaData, TResult>(requester);

            lock (_lock)
            {
                if (item != null)
                {
                    // A fetched item whose version differs clears both caches before it is stored,
                    // so that item starts the new generation.
                    CheckCacheVersion(item.Version);
                }

                // Another thread may have stored this key while the lock was released; its entry
                // is returned and the fetched item is dropped.
                if (cache.TryGetItem(key, out result))
                {
                    return result;
                }

                // Null results are cached too, so a missing entry is not requested again until the
                // next reset.
                cache.Add(key, item);
                return item;
            }
        }

        private static void CheckCacheVersion(DateTime version)
        {
            // GetItem calls this while it already holds the lock; Monitor locks are re-entrant, so
            // this does not deadlock.
            lock (_lock)
            {
                // Only the configuration-item stamp is compared, because both caches are reset
                // here together with the same date.
                if (version != _cacheCi.Version)
                {
                    _cacheCi.Reset(version);
                    _cacheDd.Reset(version);
                }
            }
        }
    }
}
