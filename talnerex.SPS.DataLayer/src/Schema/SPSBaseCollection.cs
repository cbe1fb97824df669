using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    ///     SPSBase stellt die Basisklasse von allen editierbaren Objekten im Schema dar,
    ///     dass heißt die Klasse ist die Basis für alle Container-Typen.
    /// </summary>
    public abstract class SPSBaseCollection : DictionaryBase
    {
        #region Private Fields

        /// <summary>
        ///     Contains a list of all SPS-items indexed by their name.
        /// </summary>
        private readonly Dictionary<string, ISPSBase> _nameItems =
            new Dictionary<string, ISPSBase>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        ///     Flag um den Schema-Export bei Initialisierung zu unterdrücken
        /// </summary>
        private bool isInitialize;

        /// <summary>
        ///     Flag mi dem Änderungen config-Tabellen nicht kommitted werden
        /// </summary>
        private bool isInternalUpdate;

        private SchemaBuilder builder;

        private SchemaManager manager;

        /// <summary>
        /// Fixed at construction; decides whether _nameItems is maintained and used for name
        /// lookups.
        /// </summary>
        private readonly bool _withNames;

        #endregion

        #region internal events

        /// <summary>
        ///     Event der Collection
        /// </summary>
        internal event BaseCollectionEventHandler InsertChecks;

        /// <summary>
        ///     Event der Collection
        /// </summary>
        internal event BaseCollectionEventHandler InsertLayer;

        /// <summary>
        ///     Event der Collection
        /// </summary>
        /// /// <remarks>
        ///     In diesem Event soll alles implementiert werden was tatsächlich mit der Collection zu tun hat
        ///     Siehe auch SpezialOnInsert und OnInsert
        /// </remarks>
        internal event BaseCollectionEventHandler InsertCollection;

        /// <summary>
        ///     Event der Collection
        /// </summary>
        internal event BaseCollectionEventHandler DeleteChecks;

        /// <summary>
        ///     Event der Collection
        /// </summary>
        internal event BaseCollectionEventHandler DeleteLayer;

        /// <summary>
        ///     Event der Collection
        /// </summary>
        /// /// <remarks>
        ///     In diesem Event soll alles implementiert werden was tatsächlich mit der Collection zu tun hat
        ///     Siehe auch SpezialOnRemove und OnRemove
        /// </remarks>
        internal event BaseCollectionEventHandler DeleteCollection;
        #endregion

        /// <summary>
        ///     Standardkonstruktor
        /// </summary>
        /// <param name="manager">Die Schema Mnager Instance</param>
        internal SPSBaseCollection(SchemaManager manager, SchemaBuilder builder, bool withNames)
        {
            // Both flags start false, so a plain Add or Remove runs every check and hook.
            this.isInitialize = false;
            this.isInternalUpdate = false;
            this.manager = manager;
            this.builder = builder;
            _withNames = withNames;
        }

        #region Implementation Hooks (Write/Validate for Get/Set/Insert/Remove/Validate)

        /// <summary>
        ///     Gets the internal dictionary for operations targeted for all dictionaries including Hashtables.
        /// </summary>
        internal IDictionary InternalDictionary
        {
            get { return Dictionary; }
        }

        /// <summary>
        ///     Gets or sets the IsInitialize property.
        ///     Use this property to prevent proceesing after OnInsert
        /// </summary>
        internal bool IsInitialize
        {
            get { return isInitialize; }
            set { isInitialize = value; }
        }

        internal bool IsInternalUpdate
        {
            get { return isInternalUpdate; }
            set { isInternalUpdate = value; }
        }

        /// <summary>
        ///     Liefert den SPSItem mit dem übergebenen Namen
        /// </summary>
        /// <param name="name">Der Name des SPSItem</param>
        /// <returns>Die gefundene SPSItem-Instanz, andernfalls null</returns>
        internal ISPSBase InternalFromName(string name)
        {
            if (_withNames)
            {
                if (_nameItems.ContainsKey(name))
                    return _nameItems[name];
                // If none is found - return null
                return null;
            }
            // Returns the first match, so with duplicate names in an unindexed collection the
            // result depends on hashtable order.
            return Dictionary.Values.Cast<ISPSBase>().FirstOrDefault(
                item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        ///     Fügt das Item der Collection hinzu
        /// </summary>
        /// <param name="value">Der hinzuzufügende Wert</param>
        internal void Add(ISPSBase value)
        {
            Dictionary.Add(value.ID, value);
            // The name index is filled only after the ID insert succeeded; a name already present
            // is rejected in OnInsert before the insert hooks run.
            if (_withNames)
            {
                _nameItems.Add(value.Name, value);
            }
        }

        /// <summary>
        ///     Fügt das Item der Collection hinzu
        /// </summary>
        /// <param name="value">Der hinzuzufügende Wert</param>
        internal void InternalAdd(ISPSBase value)
        {
            try
            {
                IsInternalUpdate = true;
                Dictionary.Add(value.ID, value);
                if (_withNames)
                {
                    _nameItems.Add(value.Name, value);
                }
            }
            finally
            {
                // Reset in finally so a throwing hook cannot leave later adds without checks.
                IsInternalUpdate = false;
            }
        }

        /// <summary>
        ///     Fügt ein Item der Collection hinzu ohne das OnInsert Event zu feuern
        /// </summary>
        /// <param name="value">Der hinzuzufügende Wert</param>
        internal void AddOnlyToCollection(ISPSBase value)
        {
            // An ID already present is ignored silently here, unlike Add, where Hashtable throws
            // on a duplicate key.
            if (Dictionary.Contains(value.ID)) return;
            try
            {
                isInitialize = true;
                Dictionary.Add(value.ID, value);
                if (_withNames)
                {
                    _nameItems.Add(value.Name, value);
                }
            }
            finally
            {
                // Reset in finally so one failing add cannot leave the collection permanently in
                // initialize mode.
                isInitialize = false;
            }
        }

        /// <summary>
        ///     Bestimmt ob die SPSCollection den angegebenen SPS-Key enthält.
        /// </summary>
        /// <param name="key">Der zu suchende SPS-Key</param>
        /// <returns>true wenn die SPSCollection den angegebenen SPS-Key enthält</returns>
        public bool Contains(Guid key)
        {
            return Dictionary.Contains(key);
        }

        /// <summary>
        ///     Bestimmt ob die SPSCollection den angegebenen SPS-Key enthält.
        /// </summary>
        /// <param name="key">Der zu suchende SPS-Key</param>
        /// <returns>true wenn die SPSCollection den angegebenen SPS-Key enthält</returns>
        public bool ContainsKey(Guid key)
        {
            return Contains(key);
        }

        /// <summary>
        ///     Determines if the SPSCollection contains a specific SPS name
        /// </summary>
        /// <param name="name">The Name of the item</param>
        /// <returns>true if the item name is in the collection</returns>
        public bool Contains(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (_withNames)
            {
                return _nameItems.ContainsKey(name);
            }
            return Dictionary.Values.Cast<ISPSBase>().Any(
                item => item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        ///     Determines if the SPSCollection contains a certain value
        /// </summary>
        /// <param name="value">The value to look for</param>
        /// <returns>True if a SPSBase with this instance is in the collection</returns>
        public bool ContainsValue(ISPSBase value)
        {
            foreach (ISPSBase itemValue in Dictionary.Values)
            {
                if (itemValue == value) return true;
            }
            return false;
        }

        /// <summary>
        ///     Removes the element with the specified key from the SPSCollection.
        /// </summary>
        /// <param name="key">Die ID des zu löschenden elements.</param>
        public void Remove(Guid key)
        {
            Dictionary.Remove(key);
            // Runs after the entry has left Dictionary, so the lookup in RemoveFromNames yields
            // null and the name is found by scanning _nameItems.
            RemoveFromNames(key);
        }

        /// <summary>
        ///     Entfernt einen SPSBase-Eintrag ohne das OnRemove-Event auszulösen.
        /// </summary>
        /// <param name="key">Die ID des zu löschenden elements</param>
        internal void RemoveOnlyFromCollection(Guid key)
        {
            try
            {
                isInitialize = true;
                Dictionary.Remove(key);
                RemoveFromNames(key);
            }
            finally
            {
                isInitialize = false;
            }
        }

        /// <summary>
        ///     Entfernt einen SPSBase-Eintrag aus der Collection.
        /// </summary>
        /// <param name="key">Die ID des zu löschenden elements.</param>
        internal void RemoveInternal(Guid key)
        {
            try
            {
                isInternalUpdate = true;
                Dictionary.Remove(key);
                RemoveFromNames(key);
            }
            finally
            {
                isInternalUpdate = false;
            }
        }

        /// <summary>
        /// Drops the name entry for an ID. The name is first taken from Dictionary. When the entry
        /// is already gone from Dictionary, _nameItems is scanned for a matching ID instead.
        /// </summary>
        private void RemoveFromNames(Guid key)
        {
            if (_withNames)
            {
                var prevItem = Dictionary[key] as ISPSBase;
                if (prevItem != null)
                {
                    _nameItems.Remove(prevItem.Name);
                }
                else
                {
                    // We have to do it the hard way ... searching for the item
                    // and removing it from the names hash 
                    string nameToRemove = null;
                    // The last matching ID wins; since IDs are unique keys in Dictionary, at most
                    // one name is expected to match.
                    foreach (ISPSBase item in _nameItems.Values)
                    {
                        if (item.ID == key)
                        {
                            nameToRemove = item.Name;
                        }
                    }
                    // If no entry carries the ID, nothing is removed, so an unknown key is
                    // harmless.
                    if (nameToRemove != null) _nameItems.Remove(nameToRemove);
                }
            }
        }

        /// <summary>
        ///     Gets a collection containing the keys in the SPSCollection.
        /// </summary>
        public ICollection Keys
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        ///     Gets a collection containing the values in the SPSCollection.
        /// </summary>
        public ICollection Values
        {
            get { return Dictionary.Values; }
        }

        /// <summary>
        ///     Returns an IEnumerator that represents the SPSCollection.
        /// </summary>
        /// <returns>An IEnumerator that represents the SPSCollection.</returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates values, not DictionaryEntry pairs, so foreach over the collection yields
            // the stored entries directly.
            return Dictionary.Values.GetEnumerator();
        }

        #endregion

        #region Manager project

        /// <summary>
        ///     Gets/Sets the manager for this collection.
        /// </summary>
        internal SchemaManager Manager
        {
            get { return manager; }
            set { manager = value; }
        }

        /// <summary>
        ///     Gets/Sets the builder for this collection.
        /// </summary>
        internal virtual SchemaBuilder Builder
        {
            get { return builder; }
            set { builder = value; }
        }

        #endregion Manager project

        #region Implementation
        /// <summary>
        /// Runs on every insert, including initialize and internal paths; subclasses use it for
        /// bookkeeping that must happen however the entry was added.
        /// </summary>
        protected virtual void SpecialOnCollectionInsert(object objectKey, object objectValue)
        {
        }

        protected virtual void InsertCheck(object objectKey, object objectValue)
        { }

        /// <summary>
        ///     Führt beim Einfügen in die Collection den SPS-Insert aus
        /// </summary>
        /// <param name="objectKey"></param>
        /// <param name="objectValue"></param>
        protected override void OnInsert(object objectKey, object objectValue)
        {
            var key = (Guid)objectKey;
            var value = objectValue as SPSBase;

            // Builder and Manager are attached before any check, because the SpecialOnInsert
            // overrides issue commands through them.
            if (builder != null)
            {
                value.Builder = builder;
            }
            if (manager != null)
            {
                value.Manager = manager;
            }

            if (!isInitialize)
            {
                if (!isInternalUpdate)
                {
                    // With DelayNameCheck set, the name rule is left to a subclass check; the
                    // attribute collection tests it there.
                    if (!value.DelayNameCheck)
                    {
                        // Regex-Prüfung für Namen führt bei Klassen zu Ärger
                        if (!SchemaBuilder.IsValidName(value.Name))
                            throw new SPSSchemaBuilderException(typeof (SPSBaseCollection), "InvalidName", value.Name);
                    }

                    // Auf Protect-Flag prüfen
                    if (value.IsInternalSchema && SPSDataEngine.Instance().IsProtected)
                        throw new SPSSchemaBuilderException(typeof (SPSBaseCollection), "SchemaObjectAdd");

                    // The event checks run before the subclass InsertCheck, so handlers can reject
                    // an entry before subclass rules see it.
                    if (InsertChecks != null)
                    {
                        InsertChecks(this, new SPSCollectionEventArgs(key, value));
                    }

                    InsertCheck(objectKey, objectValue);
                }

                if (_withNames && _nameItems.ContainsKey(value.Name))
                    throw new ArgumentException("An item with the same name has already been added.", "objectValue");

                if (InsertLayer != null)
                {
                    InsertLayer(this, new SPSCollectionEventArgs(key, value));
                }

                SpecialOnInsert(objectKey, objectValue);
            }
            // Collection events fire on every path, including initialize mode.
            if (InsertCollection != null)
            {
                InsertCollection(this, new SPSCollectionEventArgs(key, value));
            }

            SpecialOnCollectionInsert(objectKey, objectValue);
        }

        protected virtual void RemoveCheck(object objectKey, object objectValue)
        {}
        protected virtual void SpecialOnCollectionRemove(object objectKey, object objectValue)
        {

        }


        /// <summary>
        ///     Führt beim Löschen aus der Collection den SPS-Remove aus
        /// </summary>
        /// <param name="objectKey">Der SPS-Key des zu löschenden Objektes</param>
        /// <param name="objectValue">Der SPS-Value des zu löschenden Objektes</param>
        protected override void OnRemove(object objectKey, object objectValue)
        {
            var key = (Guid)objectKey;
            var value = objectValue as SPSBase;
            if (value != null)
            {
                if (!isInitialize)
                {
                    if (!isInternalUpdate)
                    {

                        // Interne Elemente dürfen nicht gelöscht werden
                        if (value.InternalType == InternalType.BasicInternal || value.InternalType == InternalType.Internal || value.InternalType == InternalType.Staging)
                            throw new SPSSchemaBuilderException(typeof(SPSBaseCollection), "SchemaObjectRemove");

                        if (DeleteChecks != null)
                        {
                            DeleteChecks(this, new SPSCollectionEventArgs(key, value));
                        }
                        RemoveCheck(objectKey, objectValue);
                    }
                    if (DeleteLayer != null)
                    {
                        DeleteLayer(this, new SPSCollectionEventArgs(key, value));
                    }
                    SpecialOnRemove(objectKey, objectValue);
                }
                // Runs even in initialize mode, mirroring the insert path.
                if (DeleteCollection != null)
                {
                    DeleteCollection(this, new SPSCollectionEventArgs(key, value));
                }

                SpecialOnCollectionRemove(objectKey, objectValue);
            }
        }

        /// <summary>
        /// Runs inside OnInsert only when not initializing; this is where subclasses issue the
        /// schema add command.
        /// </summary>
        protected abstract void SpecialOnInsert(object objectKey, object objectValue);

        protected abstract void SpecialOnRemove(object objectKey, object objectValue);

	    #endregion
	}
}
