/*
 * Keeps schema objects of one kind in two concurrent maps, one keyed by Guid and, when names are
 * enabled, one keyed by name ignoring case, so callers can look items up either way. The Guid map
 * is the primary store: Count, enumeration, GetFirst, Filter, Exists and Find read only it, and
 * UpdateNames rebuilds the name map from it. Public lookups first call an optional loader delegate
 * when the item is missing or not fully loaded, while LoadedContains, the FromLoaded lookups and
 * anything run inside DontLoad skip loading. NameIdDictionary offers a simpler pair of name and ID
 * maps without loaders, and DataTableRuleTable searches rules by type, target, data attribute and
 * object type.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    // ReSharper disable once InvalidXmlDocComment
    /// <summary>
    /// Provides most of the functionality for Tables (Collections/Dictionaries) as needed by classes such as SchemaManager, ObjectClass etc.
    /// This class cannot inherit from Dictionary&lt;string, T&gt;
    /// </summary>
    public class SchemaClassTable<T> : IEnumerable<T>, IDictionarySchemaBase<T> where T : ISchemaClassTableMember
    {
        /// <summary>
        /// Name map, compared with InvariantCultureIgnoreCase; it is created only when the table is
        /// built with names, so every name path checks _withNames before touching it.
        /// </summary>
        private readonly ConcurrentDictionary<string, T> _schemaClassTable;
        /// <summary>
        /// Guid map holding every member; all counting and enumeration go through this map.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, T> _guidSchemaClassTable;
        private const string TypeName = "talnerex.SPS.DataLayer.Schema.Internal.SchemaClassTable";
        private readonly SchemaManager _schemaManager;
        private bool _withNames;
        private Guid? _parentId;
        /// <summary>
        /// Optional loaders called before a lookup; DontLoad sets both to null for the length of
        /// one action.
        /// </summary>
        private Action<Guid?, Guid?, SchemaManager> _loaderById = null;
        private Action<Guid?, string, SchemaManager> _loaderByName = null;

        internal SchemaClassTable(SchemaManager schemaManager, bool withNames, Action<Guid?, Guid?, SchemaManager> loaderByIdById = null, Action<Guid?, string, SchemaManager> loaderByName = null, Guid? parentId = null) {
            _loaderByName = loaderByName;
            _parentId = parentId;
            _loaderById = loaderByIdById;
            _withNames = withNames;
            // Without names this map stays null, and name operations either throw
            // NamesNotSupported or return false instead of reaching it.
            if (withNames) {
                _schemaClassTable = new ConcurrentDictionary<string, T>(StringComparer.InvariantCultureIgnoreCase);
            }
            _guidSchemaClassTable = new ConcurrentDictionary<Guid, T>();
            _schemaManager = schemaManager;
        }

        /// <summary>
        /// Runs the given action without loading missing items
        /// </summary>
        internal R DontLoad<R>(Func<SchemaClassTable<T>, R> doAction) {
            // The loaders are saved so the finally block restores them even when doAction throws;
            // a nested DontLoad call restores the null values of the outer call in turn.
            var savedLoaderById = _loaderById;
            var savedLoaderByName = _loaderByName;
            try {
                _loaderById = null;
                _loaderByName = null;
                return doAction(this);
            }
            finally {
                _loaderById = savedLoaderById;
                _loaderByName = savedLoaderByName;
            }
        }

        private void LoadItem(Guid id) {
            T item;
            // The loader runs when the ID is absent or the stored item reports IsFullyLoaded
            // false; it gets null as first argument, the ID and the manager, and the caller then
            // reads the map again.
            if (_loaderById != null && (!_guidSchemaClassTable.TryGetValue(id, out item) || !item.IsFullyLoaded)) {
                _loaderById(null, id, _schemaManager);
            }
        }

        private void LoadItem(string name) {
            T item;
            // Same rule as the Guid overload, keyed by name; it is only reached after a _withNames
            // check, so the name map exists here.
            if (_loaderByName != null && (!_schemaClassTable.TryGetValue(name, out item) || !item.IsFullyLoaded)) {
                _loaderByName(null, name, _schemaManager);
            }
        }

        internal bool WithNames {
            set { _withNames = value; }
        }

        internal void Clear() {
            _guidSchemaClassTable.Clear();
            _schemaClassTable?.Clear();
        }

        internal T GetFirst() {
            // On an empty map FirstOrDefault yields a default pair, so the result is default(T);
            // on a non-empty map the item returned follows the concurrent map's enumeration order,
            // not insertion order.
            return _guidSchemaClassTable.FirstOrDefault().Value;
        }

        internal void Add(T value) {
            if (_withNames) {
                // An existing key keeps its value: adding a second item whose name matches
                // ignoring case leaves the first one in the name map, while the second still
                // enters the Guid map under its own ID.
                if (!_schemaClassTable.ContainsKey(value.Name)) {
                    _schemaClassTable.AddOrUpdate(value.Name, value, (s, v) => value);
                }
            }
            if (!_guidSchemaClassTable.ContainsKey(value.ID)) {
                _guidSchemaClassTable.AddOrUpdate(value.ID, value, (s, v) => value);
            }
        }

        internal void CopyTo(List<T> target) {
            target.AddRange(_guidSchemaClassTable.Values);
        }

        internal virtual void Remove(string key) {
            if (!_withNames) {
                throw SPSSchemaBuilderException.ConstructFromTypeName(TypeName, "NamesNotSupported");
            }
            T removed;
            // The name entry is removed first and then the Guid entry of the object actually
            // removed, so both maps drop the same item; an unknown name changes nothing.
            if (_schemaClassTable.TryRemove(key, out removed)) {
                T removedById;
                _guidSchemaClassTable.TryRemove(removed.ID, out removedById);
            }
        }

        internal virtual void Remove(Guid key) {
            T removed;
            // Removing by Guid works without names; the name map is only cleaned when it exists.
            if (_guidSchemaClassTable.TryRemove(key, out removed) && _withNames) {
                T removedByName;
                _schemaClassTable.TryRemove(removed.Name, out removedByName);
            }
        }

        internal virtual void UpdateNames() {
            if (!_withNames) {
                throw SPSSchemaBuilderException.ConstructFromTypeName(TypeName, "NamesNotSupported");
            }
            // The name map is cleared and refilled from the Guid map so renamed items are found
            // under their new names only; if two items now share a name ignoring case, the one
            // enumerated later replaces the earlier.
            _schemaClassTable.Clear();
            foreach (T guidElement in _guidSchemaClassTable.Values) {
                T element = guidElement;
                _schemaClassTable.AddOrUpdate(element.Name, element, (u, v) => element);
            }
        }

        public T this[string key] {
            get {
                if (_withNames) {
                    LoadItem(key);
                    // After loading, a name that is still absent makes the ConcurrentDictionary
                    // indexer throw KeyNotFoundException.
                    return _schemaClassTable[key];
                }
                throw SPSSchemaBuilderException.ConstructFromTypeName(TypeName, "NamesNotSupported");
            }
        }

        public T this[System.Guid key] {
            get {
                LoadItem(key);
                // Throws KeyNotFoundException when the loader did not supply the ID or no loader
                // is set.
                return _guidSchemaClassTable[key];
            }
        }

        /// <summary>
        /// Returns the object with the provided Guid
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T FromId(Guid id) {
            LoadItem(id);
            return _guidSchemaClassTable[id];
        }

        /// <summary>
        /// Returns the object with the specified Name
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>Object</returns>
        public T FromName(string key) {
            // With names the lookup goes through the indexer and throws when the name is absent;
            // without names it scans all items and returns the first name match ignoring case, or
            // default(T) when none matches.
            if (_withNames) {
                LoadItem(key);
                return this[key];
            }
            foreach (var item in this.Where(item => item.Name.Equals(key, StringComparison.InvariantCultureIgnoreCase))) {
                return item;
            }
            return default(T);
        }


        public virtual bool Contains(string key) {
            if (_withNames) {
                LoadItem(key);
                // Unlike TryGetValue(string), this overload throws NamesNotSupported on a table
                // without names.
                return _schemaClassTable.ContainsKey(key);
            }
            throw SPSSchemaBuilderException.ConstructFromTypeName(TypeName, "NamesNotSupported");
        }

        public virtual bool Contains(System.Guid key) {
            LoadItem(key);
            return _guidSchemaClassTable.ContainsKey(key);
        }

        internal virtual bool LoadedContains(Guid key) {
            return _guidSchemaClassTable.ContainsKey(key);
        }


        public bool TryGetValue(string key, out T value) {
            value = default(T);
            if (_withNames) {
                LoadItem(key);
                return _schemaClassTable.TryGetValue(key, out value);
            }
            // A table without names answers false here instead of throwing, and value stays
            // default(T).
            return false;
        }

        public bool TryGetValue(System.Guid key, out T value) {
            LoadItem(key);
            return _guidSchemaClassTable.TryGetValue(key, out value);
        }

        /// <summary>
        /// Reads only what is already in memory; no loader is called.
        /// </summary>
        internal bool TryGetValueFromLoaded(string key, out T value) {
            value = default(T);
            if (_withNames) return _schemaClassTable.TryGetValue(key, out value);
            return false;
        }

        internal bool TryGetValueFromLoaded(Guid key, out T value) {
            return _guidSchemaClassTable.TryGetValue(key, out value);
        }

        public int Count {
            get { return _guidSchemaClassTable.Count; }
        }

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return _guidSchemaClassTable.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() {
            return _guidSchemaClassTable.Values.GetEnumerator();
        }

        #endregion
        public IEnumerable<T> Filter(Predicate<T> condition) {
            // A null condition returns all values unfiltered.
            return condition == null ? _guidSchemaClassTable.Values : _guidSchemaClassTable.Values.Where(t => condition(t));
        }

        public bool Exists(Predicate<T> condition) {
            foreach (T value in _guidSchemaClassTable.Values) {
                if (condition(value)) return true;
            }
            return false;
        }

        public T Find(Predicate<T> condition) {
            foreach (T value in _guidSchemaClassTable.Values) {
                if (condition(value)) return value;
            }
            return default(T);
        }
    }

    /// <summary>
    /// Collection of ObjectTypeToClass keyed by each item's ID; adding a second item with the same
    /// ID throws ArgumentException as KeyedCollection does.
    /// </summary>
    internal class GuidToObjectTypeToClassTable : KeyedCollection<Guid, ObjectTypeToClass>
    {
        protected override Guid GetKeyForItem(ObjectTypeToClass item) {
            return item.ID;
        }
    }

    /// <summary>
    /// Pair of maps by ID and by name ignoring case for members that need no loading; lookups here
    /// never call a loader.
    /// </summary>
    internal class NameIdDictionary<T> : IEnumerable<T> where T : ISchemaClassTableMember
    {
        private readonly ConcurrentDictionary<Guid, T> _byId = new ConcurrentDictionary<Guid, T>();
        private readonly ConcurrentDictionary<string, T> _byName = new ConcurrentDictionary<string, T>(StringComparer.InvariantCultureIgnoreCase);

        public void Add(T dataTable) {
            // TryAdd leaves an existing entry in place, so an item whose name or ID is already
            // present is stored only in the map where its key is new.
            _byName.TryAdd(dataTable.Name, dataTable);
            _byId.TryAdd(dataTable.ID, dataTable);
        }
        /// <summary>
        /// Removal is by name only; the ID entry of the removed item is dropped with it.
        /// </summary>
        public void Remove(string name) {
            T dataTable;
            if (_byName.TryRemove(name, out dataTable)) {
                _byId.TryRemove(dataTable.ID, out dataTable);
            }
        }

        public bool Contains(string name) {
            return _byName.ContainsKey(name);
        }

        public bool Contains(Guid id) {
            return _byId.ContainsKey(id);
        }

        public T this[string name] {
            // Missing keys throw KeyNotFoundException with the key in the message instead of
            // returning null.
            get { if (_byName.TryGetValue(name, out var dataTable)) return dataTable; else throw new KeyNotFoundException("Element with name '" + name + "' not found."); }
        }

        public T this[Guid id] {
            get { if (_byId.TryGetValue(id, out var dataTable))return dataTable; else throw new KeyNotFoundException($"Element with ID '{id}' not found."); }
        }
        /// <summary>
        /// Enumeration reads the name map, so an item stored only under its ID is not returned
        /// here.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            return _byName.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return _byName.Values.GetEnumerator();
        }
    }
    internal class SchemaDataTableTable : NameIdDictionary<SchemaDataTable>
    {
    }

    internal class DataTableRuleTable : ConcurrentDictionary<Guid, SchemaDataTableRule>
    {

        /// <summary>
        /// Returns the first matching rule in the dictionary's enumeration order, or null when none
        /// matches; the overloads below add conditions on the data attribute and object type,
        /// compared with ==.
        /// </summary>
        public SchemaDataTableRule FindRuleType(RuleType ruleType, SchemaRuleTarget schemaRuleTarget) {
        return this.Values.FirstOrDefault(rule => rule.RuleType == ruleType && rule.SchemaRuleTarget == schemaRuleTarget);
        }

        public SchemaDataTableRule FindRuleType(RuleType ruleType, SchemaRuleTarget schemaRuleTarget, SchemaDataAttribute dataAttribute) {
            return this.Values.FirstOrDefault(rule => rule.RuleType == ruleType && rule.SchemaRuleTarget == schemaRuleTarget && rule.BelongsToDataAttribute == dataAttribute);
        }

        public SchemaDataTableRule FindRuleType(RuleType ruleType, SchemaRuleTarget schemaRuleTarget, SchemaDataAttribute dataAttribute, ObjectType objectType) {
            return this.Values.FirstOrDefault(rule => rule.RuleType == ruleType && rule.SchemaRuleTarget == schemaRuleTarget && rule.BelongsToDataAttribute == dataAttribute && rule.UsedInObjectType == objectType);
        }
    }

    internal class SchemaDataConnectorTable : NameIdDictionary<SchemaDataConnector>
    {
    }
}
