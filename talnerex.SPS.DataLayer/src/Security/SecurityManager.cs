namespace talnerex.SPS.DataLayer.Security
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using talnerex.SPS.DataLayer.Persistence;
    using talnerex.SPS.DataLayer.Persistence.Connector;
    using talnerex.SPS.DataLayer.Schema.Internal;
    using talnerex.SPS.DataLayer.Transaction;

    /// <summary>
    /// Row and attribute security of one schema: the security schema (secured base class and its
    /// attributes) and, per user, the rules read from the security views, cached until reset or
    /// unused for <see cref="CacheLifetime"/>.
    /// </summary>
    internal class SecurityManager
    {
        /// <summary>
        /// The read view rows of objects a user may read ([Read]=1, ObjectID, UserID, TypeID).
        /// </summary>
        internal const string ReadViewName = "uvw_PLSC_Access_Read";

        // Read flags per type: absent = no rule restricts the type, -1 = read denied, 1 = no rule
        // grants any object, higher = read only through the read view (number of dimension rules).
        internal const int FlagDenied = -1;
        internal const int FlagNoRule = 1;

        internal static readonly TimeSpan CacheLifetime = TimeSpan.FromMinutes(30);

        private readonly SchemaManager _schemaManager;
        private SecuritySchema _securitySchema;

        private readonly ConcurrentDictionary<Guid, ReadViewCacheEntry> _readCache = new ConcurrentDictionary<Guid, ReadViewCacheEntry>();
        private readonly ConcurrentDictionary<Guid, NoDimensionCacheEntry> _noDimensionCache = new ConcurrentDictionary<Guid, NoDimensionCacheEntry>();
        private readonly ConcurrentDictionary<Guid, AttributeSecurityDenyRules> _attributeRules = new ConcurrentDictionary<Guid, AttributeSecurityDenyRules>();

        internal SecurityManager(SchemaManager schemaManager)
        {
            _schemaManager = schemaManager;
            _securitySchema = new SecuritySchema(schemaManager);
        }

        internal SecuritySchema SecuritySchema => _securitySchema;

        /// <summary>
        /// Security is in force once a security schema (a secured base class) exists.
        /// </summary>
        internal bool IsSecurityInitialized => _securitySchema != null && _securitySchema.Exists;

        #region Security schema

        internal SecuritySchema ReadSecuritySchema(SPSTransaction transaction)
        {
            _securitySchema = new SecuritySchemaReader(_schemaManager).ReadSecuritySchema(transaction);
            ClearCaches();
            return _securitySchema;
        }

        /// <summary>
        /// Reads the security schema when the schema holds its classes; a schema without them has
        /// no security.
        /// </summary>
        internal void ReadSecuritySchemaReadOnly(SPSTransaction transaction)
        {
            if (_schemaManager.ContainsClass(SecurityConstants.SecuritySchemaDefinitionClassId))
            {
                ReadSecuritySchema(transaction);
            }
        }

        #endregion

        #region Rules

        /// <summary>
        /// How the given user may read objects of the given types: all, none, only some types, or
        /// per object through the read view.
        /// </summary>
        internal ISqlReadSecurity GetSqlSecurity(Guid[] typeIds, Guid userFragmentId)
        {
            if (!IsSecurityInitialized)
            {
                return new SqlReadSecurity(SqlSecurityType.Unrestricted, null);
            }
            typeIds = typeIds ?? new Guid[0];
            ReadViewCacheEntry entry = GetReadEntry(userFragmentId);

            Guid[] denied = entry.GetDeniedTypes(typeIds);
            Guid[] unrestricted = entry.GetUnrestrictedTypes(typeIds);
            Guid[] restricted = entry.GetAllowedRestrictedTypes(typeIds);

            if (denied.Length == typeIds.Length)
            {
                return new SqlReadSecurity(SqlSecurityType.Deny, null, null, null, denied);
            }
            if (unrestricted.Length == typeIds.Length)
            {
                return new SqlReadSecurity(SqlSecurityType.Unrestricted, null, null, unrestricted);
            }
            if (restricted.Length > 0)
            {
                return new SqlReadSecurity(SqlSecurityType.ViewBased, ReadViewName, restricted, unrestricted, denied);
            }
            return new SqlReadSecurity(SqlSecurityType.TypeRestricted, null, null, unrestricted, denied);
        }

        private ReadViewCacheEntry GetReadEntry(Guid userId)
        {
            ReadViewCacheEntry entry = _readCache.GetOrAdd(userId, LoadReadEntry);
            entry.RefreshAccess();
            return entry;
        }

        /// <summary>
        /// A type with read granted without dimension rules is unrestricted; read denied, or no
        /// grant and no dimension rule, keeps the user out; dimension rules leave the read view
        /// to decide per object.
        /// </summary>
        private ReadViewCacheEntry LoadReadEntry(Guid userId)
        {
            var entry = new ReadViewCacheEntry(userId);
            IDictionary<Guid, AccessTupel> noDimension = GetNoDimensionRules(userId);
            ReadDimensionRules dimensionRules;
            using (var command = new StaticCommand(_schemaManager, SPSTransaction.Current))
            {
                dimensionRules = command.QueryReadDimensionRules(_schemaManager.DefaultDataConnector, userId) ?? new ReadDimensionRules();
            }

            foreach (Guid typeId in _schemaManager.ObjectTypeIds)
            {
                AccessTupel access;
                noDimension.TryGetValue(typeId, out access);
                if (access != null && access.Read == Access.Deny)
                {
                    entry.SetFlag(typeId, FlagDenied);
                    continue;
                }
                if (access != null && access.Read == Access.Grant)
                {
                    continue;
                }
                Dictionary<string, int> counts;
                int ruleCount = dimensionRules.PerTypeDimensionRuleCount.TryGetValue(typeId, out counts) ? counts.Values.Sum() : 0;
                entry.SetFlag(typeId, ruleCount > 0 ? FlagNoRule + ruleCount : FlagNoRule);
            }
            return entry;
        }

        private IDictionary<Guid, AccessTupel> GetNoDimensionRules(Guid userId)
        {
            NoDimensionCacheEntry entry = _noDimensionCache.GetOrAdd(userId, id =>
            {
                using (var command = new StaticCommand(_schemaManager, SPSTransaction.Current))
                {
                    return new NoDimensionCacheEntry(command.QueryDimensionRulesNoCommonClass(_schemaManager.DefaultDataConnector, id)
                                                     ?? new Dictionary<Guid, AccessTupel>());
                }
            });
            entry.RefreshAccess();
            return entry.AccessRules;
        }

        /// <summary>
        /// The rights of a user on objects of a type that has no dimension rules; not set when the
        /// type has none.
        /// </summary>
        internal AccessTupel GetNoDimensionSecurity(Guid typeId, Guid userId)
        {
            if (!IsSecurityInitialized) return AccessTupel.GetNotSetTuple;
            AccessTupel access;
            return GetNoDimensionRules(userId).TryGetValue(typeId, out access) ? access : AccessTupel.GetNotSetTuple;
        }

        /// <summary>
        /// The attributes the current user may not read or write.
        /// </summary>
        internal AttributeSecurityDenyRules CurrentUserRules
        {
            get
            {
                if (!IsSecurityInitialized) return null;
                return _attributeRules.GetOrAdd(SecurityHelper.GetCurrentUserFragmentId, id =>
                {
                    using (var command = new StaticCommand(_schemaManager, SPSTransaction.Current))
                    {
                        return command.QueryAttributeSecurity(_schemaManager.DefaultDataConnector) ?? new AttributeSecurityDenyRules(id);
                    }
                });
            }
        }

        /// <summary>
        /// Ids of the attributes of the class the current user may not write.
        /// </summary>
        internal static List<Guid> GetWriteProtectedAttributeIds(ObjectClass objectClass)
        {
            AttributeSecurityDenyRules rules = objectClass.SchemaManager.SecurityManager?.CurrentUserRules;
            if (rules == null) return new List<Guid>();
            return rules.DenyWrite.Keys.Where(id => objectClass.AttributeTable.Contains(id)).ToList();
        }

        #endregion

        #region Resetting

        /// <summary>
        /// Forgets the rules read for one user, e.g. after his roles changed.
        /// </summary>
        internal void ResetRuleCache(Guid userFragmentId)
        {
            ReadViewCacheEntry readEntry;
            NoDimensionCacheEntry noDimensionEntry;
            AttributeSecurityDenyRules attributeRules;
            _readCache.TryRemove(userFragmentId, out readEntry);
            _noDimensionCache.TryRemove(userFragmentId, out noDimensionEntry);
            _attributeRules.TryRemove(userFragmentId, out attributeRules);
        }

        internal void ResetAttributeSecurity()
        {
            _attributeRules.Clear();
        }

        /// <summary>
        /// Rules of a removed type are no longer read; the cached ones are dropped.
        /// </summary>
        internal void RemoveSecurityRules(ObjectType objectType, SPSTransaction transaction)
        {
            ClearCaches();
        }

        /// <summary>
        /// After the rules of one type changed (e.g. a rule type was added) its cached rules are
        /// dropped with the others.
        /// </summary>
        internal void ResetSecurityRulesToDefault(ObjectType objectType, SPSTransaction transaction)
        {
            ResetSecurityRulesToDefault(transaction);
        }

        internal void ResetSecurityRulesToDefault(SPSTransaction transaction)
        {
            if (!IsSecurityInitialized) return;
            ForceResetSecurityRulesToDefault(transaction);
        }

        /// <summary>
        /// Drops every cached rule, so all users get the rules as stored from now on.
        /// </summary>
        internal void ForceResetSecurityRulesToDefault(SPSTransaction transaction)
        {
            ClearCaches();
        }

        /// <summary>
        /// Drops the rules of users that did not use them within the cache lifetime.
        /// </summary>
        internal void OnCacheTimerElapsed()
        {
            long limit = DateTime.Now.Subtract(CacheLifetime).Ticks;
            foreach (KeyValuePair<Guid, ReadViewCacheEntry> pair in _readCache.ToArray())
            {
                if (pair.Value.IsOlder(limit)) ResetRuleCache(pair.Key);
            }
            foreach (KeyValuePair<Guid, NoDimensionCacheEntry> pair in _noDimensionCache.ToArray())
            {
                if (pair.Value.IsOlder(limit)) ResetRuleCache(pair.Key);
            }
        }

        private void ClearCaches()
        {
            _readCache.Clear();
            _noDimensionCache.Clear();
            _attributeRules.Clear();
        }

        #endregion
    }
}
