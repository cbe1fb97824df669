/*
 * Keeps data protection in memory: the state of each record keyed by id, the protected classes
 * with the attribute name that identifies their records, the unique types, and per-class and
 * per-type flags that say whether record states were fetched. PartialDataProtectionLoader fills it
 * through AddProtectedItem. In minimal-loading mode, GetProtectionState pulls a class's or type's
 * records from the database the first time it is asked about them, then answers from the
 * dictionary. Reset clears the collections and sets the connection fabric used for those later
 * loads. Language classes count as protected without any entry, with "Owner" as their attribute.
 */
using Valnonex.DataLayer.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace talnerex.SPS.DataLayer.Schema.Internal.DataProtection
{
    /// <summary>
    /// Holds the information of all Protected items of the SDK, what kind of protection they have (Customizabel, Customized and so on).
    /// </summary>
    public class ProtectedDataItems : IProtectedDataItems
    {
        private IM42ConnectionFabric _connectionFabric;
        /// <summary>
        /// Set by PartialDataProtectionLoader.LoadClasses. While it is false, the internal
        /// GetProtectionState answers only from what is already stored and never loads.
        /// </summary>
        internal bool MinimalLoad { get; set; }

        /// <summary>
        /// Maps record id to state; for a repeated id, the last write wins.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DataProtectionState> _protectedItems = new ConcurrentDictionary<Guid, DataProtectionState>();
        private readonly Dictionary<Guid, string> _protectedClasses = new Dictionary<Guid, string>();
        private readonly HashSet<Guid> _uniqueTypes = new HashSet<Guid>();
        /// <summary>
        /// Maps class id to whether its record states have been loaded; the value stays false until
        /// GetProtectionState fetches them.
        /// </summary>
        private readonly Dictionary<Guid, bool> _classes = new Dictionary<Guid, bool>();
        /// <summary>
        /// Maps type id to whether its record states have been loaded, following the same rule as
        /// the class flags.
        /// </summary>
        private readonly Dictionary<Guid, bool> _types = new Dictionary<Guid, bool>();

        internal ProtectedDataItems()
        {
        }

        /// <summary>
        /// An empty id means the row only registers a class or type, not a record state.
        /// </summary>
        internal void AddProtectedItem(Guid id, Guid? typeId, Guid? classId, DataProtectionState state, bool unique, string relationAttribute, SchemaManager schemaManager)
        {
            if (id != Guid.Empty)
                _protectedItems.AddOrUpdate(id, state, (_, _) => state);

            // For relation rows, the protected class is resolved through the schema. For a
            // many-to-many relation, the class owning the left n:m attribute is registered under
            // the given attribute name. For any other relation, the class on the other side is
            // registered under that side's attribute name.
            if (!string.IsNullOrEmpty(relationAttribute))
            {
                if (classId.HasValue && schemaManager.ContainsClass(classId.Value))
                {
                    var clazz = schemaManager.GetClass(classId.Value);
                    if (clazz.AttributeTable.Contains(relationAttribute))
                    {
                        var attribute = clazz.AttributeTable[relationAttribute];
                        
                        if(attribute.RoleInRelation!=AttributeRelationRole.NoRelation && attribute.ImplementedRelation !=null)
                        {
                            (Guid id, string name) tuple;
                            if (attribute.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                            {
                                tuple = (attribute.ImplementedRelation.LeftNMAttribute.BelongsToSchemaObjectClass.ID, relationAttribute);
                            }
                            else
                            {
                                tuple = (attribute.RelationOtherSide.ID, attribute.RelationAttributeOtherSide.Name);
                            }

                            // The first registration wins, so a later row for the same class
                            // changes neither its attribute name nor its loaded flag.
                            if (!_protectedClasses.ContainsKey(tuple.id))
                            {
                                _protectedClasses.Add(tuple.id, tuple.name);
                                if (!_classes.ContainsKey(tuple.id))
                                {
                                    _classes.Add(tuple.id, false);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Identifiable classes are matched by their own "ID" attribute.
                if (classId.HasValue && !_classes.ContainsKey(classId.Value)) { _classes.Add(classId.Value, false); }
                if (classId.HasValue && !_protectedClasses.ContainsKey(classId.Value))
                {
                    _protectedClasses.Add(classId.Value, "ID"); 
                }
            }

            if (typeId.HasValue && !_types.ContainsKey(typeId.Value))
            {
                _types.Add(typeId.Value, false);
            }

            // The unique flag is recorded only for rows that carry a type id.
            if (unique && typeId.HasValue)
            {
                _uniqueTypes.Add(typeId.Value);
            }
        }

        /// <summary>
        /// Clears every collection but leaves MinimalLoad unchanged.
        /// </summary>
        internal void Reset(IM42ConnectionFabric connectionFabric)
        {
            _protectedItems.Clear();
            _protectedClasses.Clear();
            _uniqueTypes.Clear();
            _classes.Clear();
            _types.Clear();
            _connectionFabric = connectionFabric;
        }

        public bool IsUnique(Guid typeId)
        {
            return _uniqueTypes.Contains(typeId);
        }

        /// <summary>
        /// In minimal mode, each registered class or type is fetched at most once, because its flag
        /// turns true after the load; ids never passed to AddProtectedItem are never loaded. For
        /// example, the first call with class C runs LoadClassItems(C) and then reads the state,
        /// while a second call for C reads straight from the dictionary.
        /// </summary>
        internal DataProtectionState GetProtectionState(Guid id, Guid? typeId, Guid? classId, SchemaManager manager)
        {
            if (!MinimalLoad)
                return _protectedItems.TryGetValue(id, out var state) ? state : DataProtectionState.NotSet;

            if (classId.HasValue && _classes.TryGetValue(classId.Value, out var loaded) && !loaded)
            {
                var loader = new PartialDataProtectionLoader(_connectionFabric);
                loader.LoadClassItems(classId.Value, manager);
                _classes[classId.Value] = true;
            }

            if(typeId.HasValue && _types.TryGetValue(typeId.Value, out var loadedType) && !loadedType)
            {
                var loader = new PartialDataProtectionLoader(_connectionFabric);
                loader.LoadTypeItems(typeId.Value, manager);
                _types[typeId.Value] = true;
            }

            return _protectedItems.TryGetValue(id, out var protectionState) ? protectionState : DataProtectionState.NotSet;
        }

        /// <summary>
        /// Never triggers a load, so it returns NotSet for records not fetched yet.
        /// </summary>
        public DataProtectionState GetProtectionState(Guid id)
        {
            return _protectedItems.TryGetValue(id, out var state) ? state : DataProtectionState.NotSet;
        }

        /// <summary>
        /// Lists the record ids that hold the given state, after the class's records are loaded
        /// (minimal loading); ids the protection table does not list are left out.
        /// </summary>
        public List<Guid> GetItemIds(ObjectClass testClass, DataProtectionState state)
        {
            // Called only for its side effect of loading the class's records; Guid.Empty is never
            // stored as a record id, so its result is NotSet.
            GetProtectionState(Guid.Empty, null, testClass.ID, testClass.SchemaManager);
            List<Guid> ids = new List<Guid>();
            // Scans every stored record, including records loaded earlier for other classes or
            // types, not only this class's records.
            foreach (KeyValuePair<Guid, DataProtectionState> item in _protectedItems)
            {
                if (item.Value == state)
                    ids.Add(item.Key);
            }
            return ids;
        }

        /// <summary>
        /// Language classes count as protected even when they have no entry.
        /// </summary>
        public bool IsProtectedClass(ObjectClass testClass)
        {            
            if (testClass.ClassType == ObjectClassType.LanguageClass || _protectedClasses.ContainsKey(testClass.ID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when the class is neither a language class nor protected.
        /// </summary>
        public string GetProtectedAttributeName(ObjectClass testClass)
        {
            if (testClass.ClassType == ObjectClassType.LanguageClass)
            {
                return "Owner";
            }

            if (_protectedClasses.TryGetValue(testClass.ID, out var name))
            {
                return name;
            }
            return "";
        }

        /// <summary>
        /// Applies the same rules as IsProtectedClass to a data definition's class type and id.
        /// </summary>
        public bool IsProtectedDataDefinition(IDataDefinition dataDefinition)
        {
            if (dataDefinition.ClassType == ObjectClassType.LanguageClass || _protectedClasses.ContainsKey(dataDefinition.ID))
            {
                return true;
            }
            return false;
        }

        public string GetProtectedAttributeName(IDataDefinition dataDefinition)
        {
            if (dataDefinition.ClassType == ObjectClassType.LanguageClass)
            {
                return "Owner";
            }

            if (_protectedClasses.TryGetValue(dataDefinition.ID, out var name))
            {
                return name;
            }
            return "";
        }
    }
}
