/*
 * Holds the user-facing part of a schema item (display names and descriptions per LCID, protection
 * level, flags and meta info) and tracks what changed so it can be written back. The update
 * methods (UpdateDisplayName, UpdateMetaInfo) change only the in-memory state and raise
 * DisplayNameChanged or MetaInfoChanged. The matching UpdateDataSet methods then write through a
 * write context and reset the flag, so they must run after the updates. Culture lookups walk the
 * current UI culture's parent chain, then fall back to the invariant entry and then to Name.
 * SchemaMetaInfoTable is the case-insensitive name index behind MetaInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// A schema class that is visible to callers: it has display names per culture, a description
    /// and meta info besides the identity of <see cref="BasicSchemaClass"/>.
    /// </summary>
    public abstract class BasicSchemaPublicClass : BasicSchemaClass, ISchemaItem
    {
        #region Private Members
        /// <summary>
        /// Per-culture display name entries keyed by LCID; the invariant culture's entry also feeds
        /// the item's own display name fields below.
        /// </summary>
        private readonly Dictionary<int, CultureValue> _cultureValues = new Dictionary<int, CultureValue>();
        /// <summary>
        /// Descriptions per LCID, kept apart from _description, which is what
        /// CurrentCultureDescription falls back to.
        /// </summary>
        private readonly Dictionary<int, string> _descriptions = new Dictionary<int, string>();
        private readonly SchemaMetaInfoTable _metaInfo = new SchemaMetaInfoTable();
        private string _description;
        /// <summary>
        /// Invariant-culture display name state as stored in the item's own row; UpdateDisplayName
        /// copies it from the invariant CultureValue and WritePublicInfo writes it out.
        /// </summary>
        private string _originalDisplayName;
        private string _customDisplayName;
        private bool _isDeletedDisplayName;
        private ProtectionLevel _protectionLevel;
        #endregion

        internal BasicSchemaPublicClass(SchemaManager schemaManager)
            : base(schemaManager)
        {
        }

        internal BasicSchemaPublicClass(Guid id, string name, SchemaManager schemaManager)
            : base(id, name, schemaManager)
        {
        }

        /// <summary>
        /// The schema table that holds the rows of this kind of item.
        /// </summary>
        internal abstract string PrimaryTable { get; }

        public abstract void AcceptVisitor(SchemaItemVisitor visitor);

        ISchemaManager ISchemaItem.SchemaManager => SchemaManager;

        public virtual ProtectionLevel ProtectionLevel
        {
            get { return _protectionLevel; }
            internal set { _protectionLevel = value; }
        }

        public bool IsHidden { get; internal set; }

        public bool Obsolete { get; internal set; }

        public bool Staging { get; internal set; }

        public bool MetaInfoChanged { get; internal set; }

        public bool DisplayNameChanged { get; internal set; }

        #region Display names

        public string OriginalDisplayName
        {
            get { return _originalDisplayName; }
            internal set { _originalDisplayName = value; }
        }

        public string CustomDisplayName
        {
            get { return _customDisplayName; }
            internal set { _customDisplayName = value; }
        }

        public bool IsDeletedDisplayName
        {
            get { return _isDeletedDisplayName; }
            internal set { _isDeletedDisplayName = value; }
        }

        internal IDictionary<int, CultureValue> CultureValues => _cultureValues;

        internal void ClearCultureInfo()
        {
            _cultureValues.Clear();
        }

        internal void AddCultureValue(int lcid, CultureValue cultureValue)
        {
            // The entry is tied to this item and its ID so it can be stored against its owner; an
            // existing entry for the same LCID is replaced, not merged.
            cultureValue.UsedInSchemaClass = this;
            cultureValue.UsedInSchemaClassId = ID;
            _cultureValues[lcid] = cultureValue;
        }

        internal void RemoveCultureValue(int lcid)
        {
            _cultureValues.Remove(lcid);
        }

        internal CultureValue GetCultureValue(int lcid)
        {
            CultureValue value;
            return _cultureValues.TryGetValue(lcid, out value) ? value : null;
        }

        /// <summary>
        /// Returns a copy of the keys, so callers can add or remove culture values while
        /// enumerating it.
        /// </summary>
        public IEnumerable<int> CultureValueLCIDs => _cultureValues.Keys.ToArray();

        /// <summary>
        /// True when the culture has a display name that is not hidden.
        /// </summary>
        public bool ContainsDisplayName(int lcid)
        {
            CultureValue value;
            // An entry whose display name is null or empty counts as absent.
            return _cultureValues.TryGetValue(lcid, out value) && !string.IsNullOrEmpty(value.DisplayName);
        }

        public string GetDisplayName(int lcid)
        {
            CultureValue value;
            return _cultureValues.TryGetValue(lcid, out value) ? value.DisplayName : null;
        }

        internal void SetDisplayName(int lcid, string displayName)
        {
            CultureValue value;
            if (!_cultureValues.TryGetValue(lcid, out value))
            {
                // Creates the entry on first use; unlike UpdateDisplayName it neither copies the
                // invariant fields nor drops an emptied entry.
                value = new CultureValue(this) { Lcid = lcid, UsedInSchemaClassId = ID };
                _cultureValues.Add(lcid, value);
            }
            value.DisplayName = displayName;
            DisplayNameChanged = true;
        }

        /// <summary>
        /// The display name of the invariant culture; the name when there is none.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Example: with no invariant entry, or an empty one, a class named "Customer"
                // returns "Customer".
                string displayName = GetDisplayName(CultureInfo.InvariantCulture.LCID);
                return string.IsNullOrEmpty(displayName) ? Name : displayName;
            }
        }

        /// <summary>
        /// The display name of the current UI culture, falling back to its parent cultures and
        /// then to <see cref="DisplayName"/>.
        /// </summary>
        public string CurrentCultureDisplayName
        {
            get
            {
                // Stops before the invariant culture, whose entry DisplayName reads instead.
                // Example: for de-CH it tries de-CH, then de, then falls back to DisplayName.
                for (CultureInfo culture = CultureInfo.CurrentUICulture; culture != null && culture.LCID != CultureInfo.InvariantCulture.LCID; culture = culture.Parent)
                {
                    string displayName = GetDisplayName(culture.LCID);
                    if (!string.IsNullOrEmpty(displayName)) return displayName;
                }
                return DisplayName;
            }
        }

        #endregion

        #region Descriptions

        public string Description
        {
            get { return _description; }
            internal set { _description = value; }
        }

        public bool ContainsDescription(int lcid) => _descriptions.ContainsKey(lcid);

        public string GetDescription(int lcid)
        {
            string description;
            return _descriptions.TryGetValue(lcid, out description) ? description : null;
        }

        internal void SetDescription(int lcid, string description)
        {
            // Null removes the entry so ContainsDescription turns false; an empty string is kept
            // and counts as present there, though CurrentCultureDescription skips it.
            if (description == null) _descriptions.Remove(lcid);
            else _descriptions[lcid] = description;
        }

        public string CurrentCultureDescription
        {
            get
            {
                // Same walk as CurrentCultureDisplayName, but the fallback is the item's
                // Description, not an invariant entry of _descriptions.
                for (CultureInfo culture = CultureInfo.CurrentUICulture; culture != null && culture.LCID != CultureInfo.InvariantCulture.LCID; culture = culture.Parent)
                {
                    string description = GetDescription(culture.LCID);
                    if (!string.IsNullOrEmpty(description)) return description;
                }
                return Description;
            }
        }

        #endregion

        #region Meta info

        public SchemaMetaInfoTable MetaInfo => _metaInfo;

        IDictionaryBase<string, IMetaInfo> ISchemaItem.MetaInfo => _metaInfo;

        /// <summary>
        /// Pending meta info writes: _newMetaInfo needs an insert, _changedMetaInfo an update or
        /// delete; UpdateMetaInfo keeps each entry in at most one list.
        /// </summary>
        private readonly List<SchemaMetaInfo> _changedMetaInfo = new List<SchemaMetaInfo>();
        private readonly List<SchemaMetaInfo> _newMetaInfo = new List<SchemaMetaInfo>();

        /// <summary>
        /// Sets a meta info value; null clears it. The change is stored by UpdateDataSetMetaInfo.
        /// </summary>
        internal void UpdateMetaInfo(string name, string value)
        {
            SchemaMetaInfo metaInfo;
            if (_metaInfo.TryGetValue(name, out metaInfo))
            {
                // An unchanged value leaves the change lists and flag untouched.
                if (metaInfo.Value == value) return;
                metaInfo.Value = value;
                // A still-unsaved entry will be inserted with its latest value, so it is not also
                // queued as changed; the Contains checks keep each entry listed once.
                if (!_newMetaInfo.Contains(metaInfo) && !_changedMetaInfo.Contains(metaInfo)) _changedMetaInfo.Add(metaInfo);
            }
            else
            {
                // Clearing a name that has no entry needs no write.
                if (value == null) return;
                // A new entry gets a sequential SQL GUID as its ID.
                metaInfo = new SchemaMetaInfo(SequentialGuid.NewSqlGuid(), name, this, SchemaManager) { Value = value };
                _metaInfo.Add(name, metaInfo);
                _newMetaInfo.Add(metaInfo);
            }
            MetaInfoChanged = true;
        }

        /// <summary>
        /// Writes the meta info changes: new entries are inserted, entries without a value left are
        /// deleted, the others updated.
        /// </summary>
        internal void UpdateDataSetMetaInfo()
        {
            ISchemaWriteContext context = SchemaManager.WriteContext;
            // Inserts run before the changed entries are handled.
            foreach (SchemaMetaInfo metaInfo in _newMetaInfo)
            {
                metaInfo.InsertSelf(context);
            }
            foreach (SchemaMetaInfo metaInfo in _changedMetaInfo)
            {
                // A value set to null means the row is deleted and the entry leaves the table, so
                // MetaInfo no longer lists it.
                if (metaInfo.IsNull)
                {
                    metaInfo.DeleteSelf(context);
                    _metaInfo.Remove(metaInfo.Name);
                }
                else
                {
                    metaInfo.UpdateSelf(context);
                }
            }
            // The lists are cleared only after every write has returned; if a write throws, the
            // pending changes remain for another call.
            _newMetaInfo.Clear();
            _changedMetaInfo.Clear();
            MetaInfoChanged = false;
        }

        #endregion

        #region Storing display names

        /// <summary>
        /// Sets the display name of a culture; null clears it. The invariant culture is also the
        /// item's own display name.
        /// </summary>
        internal void UpdateDisplayName(int lcid, string displayName)
        {
            // Example: clearing (null) a culture with no entry returns at once; setting "Kunde"
            // for LCID 1031 with no entry creates one.
            CultureValue value = GetCultureValue(lcid);
            if (value == null)
            {
                if (displayName == null) return;
                value = new CultureValue(this) { Lcid = lcid, UsedInSchemaClassId = ID };
                _cultureValues.Add(lcid, value);
            }
            value.DisplayName = displayName;
            // Only the invariant entry is mirrored into the item's own fields, which
            // WritePublicInfo stores in the item's row.
            if (lcid == CultureInfo.InvariantCulture.LCID)
            {
                _originalDisplayName = value.OriginalDisplayName;
                _customDisplayName = value.CustomDisplayName;
                _isDeletedDisplayName = value.IsDeleted;
            }
            // The entry is removed only after the invariant fields were copied, so those fields
            // reflect the cleared state; an entry whose CultureValue reports IsNull is not kept.
            if (value.IsNull) _cultureValues.Remove(lcid);
            DisplayNameChanged = true;
        }

        /// <summary>
        /// Writes the display names: the invariant one with the item's own row, the others as rows
        /// of the item's culture table ("&lt;class&gt;-CI", owner and LCID).
        /// </summary>
        internal void UpdateDataSetCultureValues()
        {
            // Writes through the schema manager's current write context; the SchemaDataSet
            // overload writes into a given data set instead.
            UpdateDataSetCultureValues(SchemaManager.WriteContext);
        }

        internal void UpdateDataSetCultureValues(SchemaDataSet dataSet)
        {
            UpdateDataSetCultureValues(new DataSetWriteContext(dataSet));
        }

        private void UpdateDataSetCultureValues(ISchemaWriteContext context)
        {
            // The item's own row is written first.
            UpdateSelf(context);
            // For an ObjectClass, whose InstanceClassName is BasicSchemaObjectClass, this is
            // "BasicSchemaObjectClass-CI".
            string cultureTable = InstanceClassName + "-CI";
            // All culture rows of the owner are deleted and rebuilt from the dictionary, so
            // removed cultures disappear and each row gets a fresh ID; this delete must come
            // before the inserts.
            context.DeleteRelationRows(cultureTable, "Owner", ID);
            foreach (KeyValuePair<int, CultureValue> pair in _cultureValues)
            {
                // The invariant culture is skipped because its values are stored in the item's own
                // row.
                if (pair.Key == CultureInfo.InvariantCulture.LCID) continue;
                var writer = new DictionaryWriter();
                writer.Write("ID", SequentialGuid.NewSqlGuid());
                writer.Write("Owner", ID);
                writer.Write("LCID", pair.Key);
                writer.Write("DisplayName", pair.Value.OriginalDisplayName);
                writer.Write("DisplayNameCustom", pair.Value.CustomDisplayName);
                // Flags are stored as 1 or 0.
                writer.Write("DeletedDisplayName", pair.Value.IsDeleted ? 1 : 0);
                context.InsertRelationRow(cultureTable, writer);
            }
            DisplayNameChanged = false;
        }

        /// <summary>
        /// Writes the invariant display name, description and flags into the item's own row, for
        /// the columns its table has.
        /// </summary>
        internal void WritePublicInfo(ISchemaRowWriter writer)
        {
            // Each column is written only when the target table has it, so item kinds whose tables
            // lack some of these columns can share this method.
            if (writer.HasColumn("DisplayName")) writer.Write("DisplayName", _originalDisplayName);
            if (writer.HasColumn("DisplayNameCustom")) writer.Write("DisplayNameCustom", _customDisplayName);
            if (writer.HasColumn("DeletedDisplayName")) writer.Write("DeletedDisplayName", _isDeletedDisplayName ? 1 : 0);
            if (writer.HasColumn("Description")) writer.Write("Description", _description);
            // The enum is passed as is; DataRowWriter stores it as its Int32 value.
            if (writer.HasColumn("ProtectionLevel")) writer.Write("ProtectionLevel", ProtectionLevel);
            if (writer.HasColumn("Hidden")) writer.Write("Hidden", IsHidden ? 1 : 0);
            if (writer.HasColumn("Obsolete")) writer.Write("Obsolete", Obsolete ? 1 : 0);
            if (writer.HasColumn("Staging")) writer.Write("Staging", Staging ? 1 : 0);
        }

        /// <summary>
        /// Whether the item carries the given schema flag.
        /// </summary>
        internal bool HasFlag(SchemaObjectFlag flag)
        {
            switch (flag)
            {
                case SchemaObjectFlag.Hidden:
                    return IsHidden;
                case SchemaObjectFlag.Obsolete:
                    return Obsolete;
                case SchemaObjectFlag.Staging:
                    return Staging;
                default:
                    // Any other flag reports false.
                    return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// The meta info entries of a schema item, keyed by name (case-insensitive); enumerates the
    /// entries.
    /// </summary>
    public class SchemaMetaInfoTable : IDictionaryBase<string, IMetaInfo>, IEnumerable<SchemaMetaInfo>
    {
        /// <summary>
        /// Names compare ignoring case under the invariant culture, so "Color" and "COLOR" address
        /// one entry, and Add throws on such a duplicate.
        /// </summary>
        private readonly Dictionary<string, SchemaMetaInfo> _items = new Dictionary<string, SchemaMetaInfo>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name; use TryGetValue to probe.
        /// </summary>
        public SchemaMetaInfo this[string key] => _items[key];

        public ICollection<string> Keys => _items.Keys;

        public int Count => _items.Count;

        public bool ContainsKey(string key) => _items.ContainsKey(key);

        public bool TryGetValue(string key, out SchemaMetaInfo value) => _items.TryGetValue(key, out value);

        internal void Add(string key, SchemaMetaInfo value) => _items.Add(key, value);

        internal bool Remove(string key) => _items.Remove(key);

        internal void Clear() => _items.Clear();

        /// <summary>
        /// The explicit interface members expose the same entries typed as IMetaInfo.
        /// </summary>
        IMetaInfo IDictionaryBase<string, IMetaInfo>.this[string key] => _items[key];

        int IDictionaryBase<string, IMetaInfo>.Count() => _items.Count;

        /// <summary>
        /// Enumerates the entries, not the names.
        /// </summary>
        public IEnumerator<SchemaMetaInfo> GetEnumerator() => _items.Values.GetEnumerator();

        IEnumerator<IMetaInfo> IEnumerable<IMetaInfo>.GetEnumerator() => _items.Values.Cast<IMetaInfo>().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
