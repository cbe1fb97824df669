/*
 * Models one attribute of a schema object class and stores it as a row of the attribute table. The
 * attribute holds its value type, sizes, nullability, key, index, proxy and timestamp flags,
 * default value and its place in relations. CreateNewObjectAttribute builds one through the full
 * constructor, which adds it to its owning class's attribute table, then applies the remaining
 * settings and inserts the row. SaveSelf and FormatDefaultValue turn the state into column values,
 * and GetDefaultFromString parses a stored default back into a typed value. Relation-derived
 * properties read the shared ObjectRelation to find the other side, and the history flags combine
 * timestamp, key, virtual, blob and text rules. The object-tree structure, index table and reader
 * attribute are created lazily on first access, and DeleteSelf removes relation rows and indexes
 * before its own row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
	/// <summary>
	/// The full constructor adds each instance to its owning class's AttributeTable, and DeleteSelf
	/// removes it by name; the debugger display shows the name and the raw value type field.
	/// </summary>
	[DebuggerDisplay("Name={Name}, ValueType={_attributeValueType}")]
	public class ObjectAttribute : BasicSchemaPublicClass, IAttribute
	{
        /// <summary>
        /// InstanceClassName returns this name, and PrimaryTable returns the table name below.
        /// </summary>
        internal const string ClassName = "BasicSchemaAttributeClass";
        internal const string DatabaseTable = "SchemaObjectAttribute";

		internal static Guid LanguageDependentAttributeID            = new Guid("{f29b5b6f-bac3-4816-be83-fee6aae9eae5}");
        internal static Guid DisableHistoryAttributeID               = new Guid("{4ff8e6ac-f2a3-4d9f-847a-1e6d79e1b280}");
        internal static Guid DisplayNameID                           = new Guid("{9a1c4d17-af83-4a11-ae07-bfdc216ab250}");

        internal static readonly Guid ProtectionLevelID = new Guid("{009D4549-249F-41ee-824D-3CA13DF85D0A}");
        internal static readonly Guid DisplayNameCustomId = new Guid("{633890EB-456C-4174-9166-948BC6AA0596}");
        internal static readonly Guid DisplayNameDeletedId = new Guid("{7F673952-131D-4F80-B5D6-BD6D2D9D3DE7}");
        internal static readonly Guid HiddenId = new Guid("{C7E07E60-3698-403E-B223-61F7B5FD32B0}");
        internal static readonly Guid ObsoleteId = new Guid("{ADC51832-C48B-451A-B769-AA5A6A82AC18}");
        internal static readonly Guid StagingId = new Guid("{E20F1AA8-BA15-424A-A7CD-3292CF296E7D}");

        private SchemaDataAttribute _storedIn; //ref. auf uebergeordnete SchemaDaten

        private ObjectClass _belongsToSchemaObjectClass;	//Eigentuemer-ObjectClass

        /// <summary>
        /// Created on demand by the BelongsToIndex getter; DeleteSelf reads the field directly, so
        /// deleting an attribute never creates an empty index table.
        /// </summary>
        private SchemaClassTable<SchemaDataIndex> _belongsToIndex;
                                           //Eigentuemer-Spaltenbeschreibung

        private ObjectRelation _implementedRelation;      //ID des Attributs einer Relation, NULL wenn keine Relation oder 1:N/N:M-Relation

        private AttributeRelationRole _roleInRelation; //Kennzeichnung, ob Attribut 1.seitig/N-seitig in der Relation ist

        /// <summary>
        /// When set, AttributeRelationSide reports One2N for this attribute, provided the relation
        /// is not ManyToMany.
        /// </summary>
        private ObjectAttribute _idForVirtualRelation;               //ID des Relationsattributs, das fuer die 1:N-Relation anstelle des Pointers als virt. Attr. eingesetzt wird

        private AttributePrimaryKey _primaryKey;         //flag, ob Primaerschluessel
        private AttributeIndexType _hasIndex;           //flag, ob Index
        private AttributeProxyRole _useForProxy;        //flag, ob Attribut auch als Proxy dient
        private AttributeType _attributeValueType;    //Datentyp
        private int _attributeLength = 0;             //Attributlaenge (Stringlength)
        /// <summary>
        /// Both constructors run Init, which sets this to 0; after that only the Currency branch of
        /// AttributeValueType or the Precision setter for DecimalType change it.
        /// </summary>
        private int _precision = 18; //Precision    (dezimale Stellen vor dem Komma)
        private int _scale = 0; //Scale        (dezimale Stellen nach dem Komma)
        private ProtectionLevel _protectionLevel;
        /// <summary>
        /// Raw stored flag; the DataProtectionIgnored property can return a different value derived
        /// from timestamp and language rules.
        /// </summary>
        private AttributeDataProtection _dataProtectionIgnored;
        private LanguageDependent _languageDependent;
        private object _defaultValue;
        private AttributeAllowNull _allowNull;          //flag, ob NULL-Werte zulaessig
        private AttributeReadOnly _readOnly;            //flag, ob Feld sich veraendern laesst
        private AttributeTimeStamp _isTimeStamp;        //flag, ob Datenfeld nicht manuell sondern automatisch beschrieben wird
        private bool _disableHistory = false;

        private Guid _idForVirtualRelationId;
        private Guid _belongsToSchemaObjectClassId;
        private bool _autoIncrement;
        private long _autoIncrementSeed;
        private bool _autoNumbering;

        /// <summary>
        /// Set once the tree-structure lookup has run or a value was assigned, so a null result is
        /// not looked up again.
        /// </summary>
        private bool _objectTreeStructureLoaded = false;
        private ObjectTreeStructure _usedInObjectTreeStructure;

        private static readonly int _allowedAttributeNameLength = 128;

        /// <summary>
        /// Resets relation, index and flag state to neutral values. Fields it leaves alone, such as
        /// _primaryKey, _useForProxy and _attributeLength, keep their declared or default values.
        /// Both constructors call it first, so type-dependent sizes must be applied after it.
        /// </summary>
        private void Init()
        {
            _implementedRelation = null;
            _roleInRelation = AttributeRelationRole.NoRelation;
            _storedIn = null;
            _isTimeStamp = AttributeTimeStamp.NotSupported;
            _allowNull = AttributeAllowNull.AllowNull;
            _readOnly = AttributeReadOnly.AllowWrite;
            _defaultValue = null;
            _hasIndex = AttributeIndexType.NoIndex;
            _precision = 0;
            _scale = 0;
            _languageDependent = LanguageDependent.NotSupported;
            _disableHistory = false;
            AutoIncrement = false;
            AutoNumbering = false;
            _belongsToIndex = null;
        }

        internal override string PrimaryTable => DatabaseTable;

        /// <summary>
        /// Maps a schema type to a .NET type in two steps: first to the query attribute type, then
        /// to the CLR type the query layer uses for that query type.
        /// </summary>
        public static Type GetSystemTypeForSchemaType(AttributeType attributeType)
        {
            return BaseExpression.GetAttributeTypeDotNetType(AttributeExpression.GetQueryAttributeType(attributeType, false));
        }

        /// <summary>
        /// Parses stored default text into a typed value for the given attribute type. Null input,
        /// any parse failure (caught below) and types without a case all yield null. Example: "42"
        /// with IntType gives the int 42, while "abc" with IntType throws inside the try and
        /// returns null.
        /// </summary>
        internal static object GetDefaultFromString(string defaultTemp, AttributeType attributeType)
        {
            object def = null;
            if (defaultTemp != null)
            {
                try
                {
                    switch (attributeType)
                    {
                        case AttributeType.StringType:
                        case AttributeType.TextType:
                        case AttributeType.StringTypeShort:
                        case AttributeType.CurrencyCode:
                            def = defaultTemp;
                            break;
                        case AttributeType.GuidType:
                            def = new Guid(defaultTemp);
                            break;
                        case AttributeType.IntType:
                            def = int.Parse(defaultTemp);
                            break;
                        case AttributeType.DateType:
                            DateTime tempdate;
                            // The sortable "s" pattern that FormatDefaultValue writes is tried
                            // first, so stored dates read back exactly. Any other text falls back
                            // to current-culture parsing. If that also fails, def stays null
                            // without an exception.
                            if (DateTime.TryParseExact(defaultTemp,"s", System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.AdjustToUniversal,out tempdate))
                            {
                                def = tempdate;
                            }
                            else
                            {
                                if (DateTime.TryParse(defaultTemp, out tempdate))
                                {
                                    def = tempdate;
                                }
                            }
                                break;
                        case AttributeType.LongType:
                            def = long.Parse(defaultTemp);
                            break;
                        case AttributeType.FloatType:
                            // A freshly created NumberFormatInfo is culture-independent, so "." is
                            // the decimal separator on any machine: "1.5" parses as 1.5.
                            def = float.Parse(defaultTemp, new System.Globalization.NumberFormatInfo());
                            break;
                        case AttributeType.BoolType:
                            // Stored as the int 0 or 1, not as a bool. Any non-zero number such as
                            // "5" becomes 1. Text like "true" makes int.Parse throw, so the result
                            // is null.
                            if (int.Parse(defaultTemp) == 0)
                                def = 0;
                            else
                                def = 1;
                            break;
                        case AttributeType.BitType:
                            // Numeric text or "True"/"False" text in any letter case is accepted,
                            // and the result is stored as the int 1 or 0.
                            int bitTemp;
                            // Text that is neither a number nor True/False makes Boolean.Parse
                            // throw, and the catch below turns that into null.
                            if (int.TryParse(defaultTemp, out bitTemp) ? bitTemp != 0 : Boolean.Parse(defaultTemp))
                                def = 1;
                            else
                                def = 0;
                            break;
                        case AttributeType.DecimalType:
                        case AttributeType.Currency:
                            // Decimal and Currency share the culture-independent parse, so "12.50"
                            // becomes 12.50m.
                            def = decimal.Parse(defaultTemp, new System.Globalization.NumberFormatInfo());
                            break;
                    }
                }
                catch
                {
                    // Every format or overflow exception from the parses above ends here, so a
                    // malformed stored default becomes no default at all.
                    def = null;
                }
            }
            return def;
        }

        /// <summary>
        /// Builds a new attribute, applies all settings and writes it through the context in one
        /// step. The constructor runs first so that the type-dependent sizes are in place. The
        /// later Precision and Scale assignments only take effect for DecimalType, so a Currency
        /// attribute keeps the manager's precision and scale. AttributeLength, however, overwrites
        /// the 128 that TextType sets. LanguageDependent is assigned to the field directly.
        /// </summary>
        internal static ObjectAttribute CreateNewObjectAttribute(Guid id, string name, string description,
            AttributePrimaryKey primaryKey, AttributeProxyRole usedForProxy, AttributeType attributeValueType,
            int attributeLength, int scale, int precision, AttributeAllowNull allowNull,
            AttributeTimeStamp isTimeStamp, AttributeIndexType hasIndex, InternalType isSchemaObject,
            object defaultValue, LanguageDependent languageDependent, ISchemaWriteContext context, ObjectClass objectClass, SchemaManager schemaManager)
        {
            ObjectAttribute result = new ObjectAttribute(id, name, objectClass, attributeValueType, usedForProxy, allowNull, schemaManager);
            result.IsTimeStamp = isTimeStamp;
            result.AttributeLength = attributeLength;
            result.Precision = precision;
            result.Scale = scale;
            result.IsSchemaObject = isSchemaObject;
            result.PrimaryKey = primaryKey;
            result.DefaultValue = defaultValue;
            result.HasIndex = hasIndex;
            result.Description = description;
            result._languageDependent = languageDependent;
#pragma warning disable CS0618 // Type or member is obsolete
            // The insert comes last so that the written row carries every value set above.
            result.InsertSelf(context);
#pragma warning restore CS0618 // Type or member is obsolete
            return result;
        }

        /// <summary>
        /// Minimal constructor that leaves owner, type and relation data to be assigned later;
        /// unlike the full constructor, it does not add the attribute to any class table.
        /// </summary>
        internal ObjectAttribute(SchemaManager schemaManager)
            : base(schemaManager)
        {
            Init();
        }

        internal ObjectAttribute(Guid id, string name,
            ObjectClass belongsToSchemaObjectClass, AttributeType attributeValueType,
            AttributeProxyRole useForProxy, AttributeAllowNull allowNull, SchemaManager schemaManager)
            : base(id, name, schemaManager)
        {
            // Init must run before AttributeValueType, because Init zeroes the precision and scale
            // that the Currency branch of that setter fills in.
            Init();
            AttributeValueType = attributeValueType;
            _useForProxy = useForProxy;
            _primaryKey = AttributePrimaryKey.NotPrimaryKey;
            _allowNull = allowNull;
            _languageDependent = LanguageDependent.NotSupported;
            _isTimeStamp = AttributeTimeStamp.NotTimeStamp;
            _belongsToSchemaObjectClass = belongsToSchemaObjectClass;
            // The owning class must not be null: the attribute adds itself to that class's
            // AttributeTable here, and DeleteSelf later removes it by name.
            _belongsToSchemaObjectClass.AttributeTable.Add(this);
            _belongsToIndex = null;
        }

        public override void AcceptVisitor(SchemaItemVisitor visitor)
        {
            visitor.Accept(this);
        }

        /// <summary>
        /// Deletion runs in this order: relation rows that name this attribute on either side, then
        /// every index it belongs to, then its own row via the base class. Last, it drops its entry
        /// in the owner's table and its in-memory relation links.
        /// </summary>
        internal override void DeleteSelf(ISchemaWriteContext context)
        {
            context.DeleteRelationRows("SchemaObjectRelation", "LeftAttribute", ID);
            context.DeleteRelationRows("SchemaObjectRelation", "RightAttribute", ID);

            // delete index too (but leave table alone !)
            if (_belongsToIndex != null)
            {
                // The indexes are copied into an array and deleted from that copy, so the loop
                // does not enumerate the live table while each index deletes itself.
                SchemaDataIndex[] byIndex = new SchemaDataIndex[_belongsToIndex.Count];
                int i = 0;
                foreach (SchemaDataIndex single in _belongsToIndex)
                {
                    byIndex[i++] = single;
                }

                foreach (SchemaDataIndex deleteItem in byIndex)
                {
                    deleteItem.DeleteSelf(context);
                }
            }

            base.DeleteSelf(context);

            // Removal is guarded by Contains, so an attribute that is no longer in the owner's
            // table is simply skipped.
            if (_belongsToSchemaObjectClass.AttributeTable.Contains(Name))
            {
                _belongsToSchemaObjectClass.AttributeTable.Remove(Name);
            }

            _idForVirtualRelation = null;
            _implementedRelation = null;
            _storedIn = null;
        }

        internal override string NameSortCondition
        {
            get
            {
                // The two sort keys match the two values NameSelectCondition supplies: the owning
                // class ID, then the name.
                return "BelongsToSchemaObjectClass,Name";
            }
        }

        internal override object[] NameSelectCondition
        {
            get
            {
                // Names are looked up per owning class, so no condition can be built without an
                // owner, and an exception is raised instead.
                if (_belongsToSchemaObjectClass == null)
                {
                    throw new SPSSchemaBuilderException(typeof(ObjectAttribute), "BelongstoClassNoValue");
                }
                // Single quotes are doubled for use in SQL text; for example, it's becomes it''s.
                return new object[] { _belongsToSchemaObjectClass.ID, Name.Replace("'", "''") };
            }
        }

        /// <summary>
        /// Columns present in every table are written unconditionally. The rest are written only
        /// when the writer reports the column, so the same code can write to tables that lack those
        /// columns.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            writer.Write("PrimaryKey", (int)_primaryKey);
            writer.Write("UsedForProxy", (int)_useForProxy);
            writer.Write("ValueType", (int)_attributeValueType);
            writer.Write("AttributeLength", _attributeLength);
            writer.Write("AllowNull", (int)_allowNull);
            writer.Write("HasIndex", (int)_hasIndex);
            writer.Write("IsTimeStamp", (int)_isTimeStamp);
            if (writer.HasColumn("Scale"))
                writer.Write("Scale", Scale);
            if (writer.HasColumn("Precision"))
                writer.Write("Precision", Precision);
            if (writer.HasColumn("LanguageDependent"))
                writer.Write("LanguageDependent", (int)_languageDependent);
            if (writer.HasColumn("ReadOnly"))
                writer.Write("ReadOnly", (int)_readOnly);
            if (writer.HasColumn("ProtectionLevel"))
                writer.Write("ProtectionLevel", (int)_protectionLevel);
            // Writes the DataProtectionIgnored property, not the field. A timestamp attribute
            // therefore stores Ignored, and a language-dependent one can store the value of its
            // owner-of-language class's attribute.
            if (writer.HasColumn("DataProtectionIgnored"))
                writer.Write("DataProtectionIgnored", (int)DataProtectionIgnored);
            if (writer.HasColumn("DisableHistory"))
            {
                writer.Write("DisableHistory", _disableHistory ? 1 : 0);
            }
            if (writer.HasColumn("DefaultValue"))
            {
                writer.Write("DefaultValue", FormatDefaultValue());
            }

            // Needs an owning class; its ID links the row to that class.
            writer.Write("BelongsToSchemaObjectclass", _belongsToSchemaObjectClass.ID);
        }

        /// <summary>
        /// Turns the default value into the text that GetDefaultFromString reads back. A null
        /// default, a value whose runtime type does not match the attribute type, and types without
        /// a case all give null. Example: a DecimalType default of 3.25m becomes "3.25", but the
        /// same type holding an int becomes null.
        /// </summary>
        private string FormatDefaultValue()
        {
            if (_defaultValue == null)
                return null;

            switch (_attributeValueType)
            {
                case AttributeType.StringType:
                case AttributeType.GuidType:
                case AttributeType.TextType:
                case AttributeType.BoolType:
                case AttributeType.StringTypeShort:
                case AttributeType.CurrencyCode:
                    // Text-like types, Guid and Bool use plain ToString. A Bool default held as
                    // the int 1 gives "1", which GetDefaultFromString parses back to 1.
                    return _defaultValue.ToString();
                case AttributeType.IntType:
                    if (_defaultValue is int)
                        return ((int)_defaultValue).ToString(new System.Globalization.NumberFormatInfo());
                    break;
                case AttributeType.DateType:
                    if (_defaultValue is DateTime)
                        return ((DateTime)_defaultValue).ToString("s");
                    break;
                case AttributeType.LongType:
                    if (_defaultValue is long)
                        return ((long)_defaultValue).ToString(new System.Globalization.NumberFormatInfo());
                    break;
                case AttributeType.FloatType:
                    if (_defaultValue is float)
                        return ((float)_defaultValue).ToString(new System.Globalization.NumberFormatInfo());
                    break;
                case AttributeType.DecimalType:
                case AttributeType.Currency:
                    if (_defaultValue is decimal)
                        return ((decimal)_defaultValue).ToString(new System.Globalization.NumberFormatInfo());
                    break;
                case AttributeType.BitType:
                    // Both bool and int are accepted, so the 0 or 1 that GetDefaultFromString
                    // produces for BitType round-trips as "0" or "1".
                    if (_defaultValue is bool)
                        return ((bool)_defaultValue) ? "1" : "0";
                    if (_defaultValue is int)
                        return ((int)_defaultValue) != 0 ? "1" : "0";
                    break;
            }
            return null;
        }

        public override string InstanceClassName => ClassName;

        #region PUBLIC-PROPERTIES

        public AttributePrimaryKey PrimaryKey
        {
            get { return _primaryKey; }
            internal set { _primaryKey = value; }
        }

        public AttributeIndexType HasIndex
        {
            get { return _hasIndex; }
            internal set { _hasIndex = value; }
        }

        internal Guid IDForVirtualRelationId
        {
            get { return _idForVirtualRelationId; }
            set { _idForVirtualRelationId = value; }
        }

        public ObjectAttribute IDForVirtualRelation
        {
            get { return _idForVirtualRelation; }
            internal set { _idForVirtualRelation = value; }
        }

        public AttributeProxyRole UseForProxy
        {
            get { return _useForProxy; }
            internal set { _useForProxy = value; }
        }

        public ObjectClass BelongsToSchemaObjectClass
        {
            get { return _belongsToSchemaObjectClass; }
            internal set { _belongsToSchemaObjectClass = value; }
        }

        internal Guid BelongsToSchemaObjectClassId
        {
            get { return _belongsToSchemaObjectClassId; }
            set { _belongsToSchemaObjectClassId = value; }
        }

        public bool AutoIncrement
        {
            get { return _autoIncrement; }
            internal set { _autoIncrement = value; }
        }

        public long AutoIncrementSeed
        {
            get { return _autoIncrementSeed; }
            internal set { _autoIncrementSeed = value; }
        }

        public bool AutoNumbering
        {
            get { return _autoNumbering; }
            internal set { _autoNumbering = value; }
        }

        /// <summary>
        /// True only for the VirtualRelationEnd type. Virtual attributes are kept out of the
        /// history flags, and LoadObjectTreeStructure resolves them through the other side.
        /// </summary>
        public bool IsVirtual
        {
            get
            {
                if (_attributeValueType == AttributeType.VirtualRelationEnd)
                    return true;
                else
                    return false;
            }
        }

        public bool DisableHistory
        {
            get
            {
                return _disableHistory;
            }
            internal set
            {
                _disableHistory = value;
            }
        }

        /// <summary>
        /// Returns true if this attribute is used by PROXY or is a TYPEATTRIBUTE and which is not the ID-Proxy
        /// These Attributes are history-relevant, but are not timestamp attributes and are therefore excluded from the IsHistoryAttribute property.
        /// </summary>
        public bool IsMandatoryHistoryAttribute
        {
            get
            {
                // Both conditions must hold. First, the attribute is a key, is used in a type
                // attribute, or is named Expression-ObjectID or TypeID. Second, it is non-virtual,
                // not NotTimeStamp, and neither Blob nor Text. Example: a primary-key IntType
                // attribute marked NotTimeStamp still returns false.
                if (PrimaryKey != AttributePrimaryKey.NotPrimaryKey || IsUsedInTypeAttribute || Name == "Expression-ObjectID" || Name == "TypeID")
                {
                    if (IsVirtual == false && (IsTimeStamp != AttributeTimeStamp.NotTimeStamp && AttributeValueType != AttributeType.BlobType && AttributeValueType != AttributeType.TextType))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsUsedInCommonConstraints
        {
            get
            {
                // True for writable attributes that are not NotTimeStamp and whose type is not
                // ExpressionGuidType, Unknown or VirtualRelationEnd.
                return IsTimeStamp != AttributeTimeStamp.NotTimeStamp &&
                       this.AttributeValueType != AttributeType.ExpressionGuidType &&
                       this.AttributeValueType != AttributeType.Unknown &&
                       this.AttributeValueType != AttributeType.VirtualRelationEnd &&
                       this.ReadOnly == AttributeReadOnly.AllowWrite;
            }
        }

        /// <summary>
        /// Return true if attribute which is reserved for history or user data.
        /// </summary>
        public bool IsHistoryAttribute
        {
            get
            {
                // Mandatory history attributes always count. Any other attribute is excluded if it
                // is virtual, history-disabled, NotTimeStamp or Blob. So a Text attribute can be a
                // history attribute here, even though IsMandatoryHistoryAttribute rejects Text.
                if (!IsMandatoryHistoryAttribute && ((IsVirtual || DisableHistory || IsTimeStamp == AttributeTimeStamp.NotTimeStamp) || AttributeValueType == AttributeType.BlobType))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsDisabledHistoryAttribute
        {
            get
            {
                // Selects the attributes that IsHistoryAttribute would accept except for
                // DisableHistory. That means history is disabled, the attribute is not mandatory,
                // not virtual, not NotTimeStamp and not Blob.
                if (DisableHistory == true && !IsMandatoryHistoryAttribute && IsVirtual == false && (IsTimeStamp != AttributeTimeStamp.NotTimeStamp && AttributeValueType != AttributeType.BlobType))
                {
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns true if attribute is the N or NM side of an relation over a history relation.
        /// Attribute is the N or NM side of a one side pickup relation.
        /// These relations side only be saved if there is a transaction between userdata and history.
        /// </summary>
        public bool IsHistoryRelationAttribute
        {
            get
            {
                // Any relation role qualifies unless the other side is known and is a pickup value
                // class. An unresolved (null) other side still counts as a history relation.
                if (this.RoleInRelation != AttributeRelationRole.NoRelation &&
                    (this.RelationOtherSide == null || this.RelationOtherSide.ClassType != ObjectClassType.PickupValueClass))
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsBasicAttribute
        {
            get
            {
                // Read through De Morgan: the attribute is basic when it is NotTimeStamp, a
                // primary key, used in a type attribute, or named Expression-ObjectID.
                if (!(IsTimeStamp != AttributeTimeStamp.NotTimeStamp && PrimaryKey == AttributePrimaryKey.NotPrimaryKey && IsUsedInTypeAttribute == false) || Name == "Expression-ObjectID")
                {
                    return true;
                }

                return false;
            }
        }

        internal ObjectTreeStructure UsedInObjectTreeStructure
        {
            get
            {
                // The lookup runs at most once. After the first read the flag is set even when the
                // result is null, and the setter also marks the value as loaded.
                if (_objectTreeStructureLoaded)
                {
                    return _usedInObjectTreeStructure;
                }else
                {
                    if (_usedInObjectTreeStructure == null)
                    {
                        // The getter returns whatever the field holds after this call.
                        LoadObjectTreeStructure();                                              
                    }

                    _objectTreeStructureLoaded = true;
                    return _usedInObjectTreeStructure;
                }
            }
            set
            {
                _usedInObjectTreeStructure = value;

                _objectTreeStructureLoaded = true;
            }
        }

        private void LoadObjectTreeStructure()
        {
            // Without an other-side attribute there is no relation to resolve, so the field stays
            // null.
            if (RelationAttributeOtherSide == null)
            {
                return;
            }

            if (IsVirtual)
            {
                // A virtual relation end is resolved through the real attribute on the other side
                // of the relation.
                SchemaManager.LoadObjectTreeStructureByAttribute(RelationAttributeOtherSide);
            }
            else
            {
                SchemaManager.LoadObjectTreeStructureByAttribute(this);
            }
        }

        IObjectTreeStructure IAttribute.UsedInObjectTreeStructure => UsedInObjectTreeStructure;

        public AttributeType AttributeValueType
        {
            get { return _attributeValueType; }
            internal set
            {
                // Some types fix their sizes when assigned: Currency takes scale and precision
                // from the schema manager, and TextType sets the length to 128. Other types leave
                // the sizes unchanged, so switching away from Currency keeps its scale and
                // precision.
                switch (value)
                {
                    case AttributeType.Currency:
                        _scale = SchemaManager.CurrencyScale;
                        _precision = SchemaManager.CurrencyPrecision;
                        break;
                    case AttributeType.TextType:
                        _attributeLength = 128;
                        break;
                }
                _attributeValueType = value;
            }
        }

        public AttributeTimeStamp IsTimeStamp
        {
            get { return _isTimeStamp; }
            internal set { _isTimeStamp = value; }
        }

        public ObjectRelation ImplementedRelation
        {
            get { return _implementedRelation; }
            internal set { _implementedRelation = value; }
        }

        public ObjectClass RelationOtherSide
        {
            get
            {
                // As the left attribute, it returns the right attribute's class, and as the right
                // attribute, the left one's. In a ManyToMany relation, the left N:M attribute
                // returns the left attribute's class and the right N:M attribute the right one's.
                // Any other case yields null.
                if (_implementedRelation != null)
                {
                    if (_implementedRelation.LeftAttribute == this)
                    {
                        return _implementedRelation.RightAttribute.BelongsToSchemaObjectClass;
                    }
                    
                    else if (_implementedRelation.RightAttribute == this)
                    {
                        return _implementedRelation.LeftAttribute.BelongsToSchemaObjectClass;
                    }
                    
                    else if (_implementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                    {
                        if (_implementedRelation.LeftNMAttribute == this)
                        {
                            return _implementedRelation.LeftAttribute.BelongsToSchemaObjectClass;
                        }
                        else if (_implementedRelation.RightNMAttribute == this)
                        {
                            return _implementedRelation.RightAttribute.BelongsToSchemaObjectClass;
                        }
                    }
                }
                return null;
            }
        }

        public ObjectAttribute RelationAttributeOtherSide
        {
            get
            {
                // Uses the same matching as RelationOtherSide, but returns the attribute itself
                // instead of its class.
                if (_implementedRelation != null)
                {
                    if (_implementedRelation.LeftAttribute == this)
                    {
                        return _implementedRelation.RightAttribute;
                    }
                    
                    else if (_implementedRelation.RightAttribute == this)
                    {
                        return _implementedRelation.LeftAttribute;
                    }
                    
                    else if (_implementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                    {
                        if (_implementedRelation.LeftNMAttribute == this)
                        {
                            return _implementedRelation.LeftAttribute;
                        }
                        else if (_implementedRelation.RightNMAttribute == this)
                        {
                            return _implementedRelation.RightAttribute;
                        }
                    }
                }

                return null;
            }
        }
        public bool IsUsedInTypeAttribute
        {
            get
            {
                // True for a MultiRelation role, or for an attribute implementing a relation whose
                // TypeRelation is anything other than NoTypeRelation.
                if (_roleInRelation == AttributeRelationRole.MultiRelation ||
                    ((_implementedRelation != null) && (_implementedRelation.TypeRelation != TypeRelation.NoTypeRelation)))
                    return true;
                else
                    return false;
            }
        }

        public object DefaultValue
        {
            get { return _defaultValue; }
            internal set { _defaultValue = value; }
        }

        public LanguageDependent LanguageDependent
        {
            get { return _languageDependent; }
            internal set { _languageDependent = value; }
        }

        public AttributeRelationSide AttributeRelationSide
        {
            get
            {
                // The checks run in order. No role or no relation gives NoRelation. A ManyToMany
                // relation gives N2M before the virtual-relation link is considered. A set
                // IDForVirtualRelation gives One2N, and anything else gives N2One.
                if (_roleInRelation == AttributeRelationRole.NoRelation || this.ImplementedRelation == null)
                    return AttributeRelationSide.NoRelation;

                else if (this.ImplementedRelation.RelationClass == ObjectRelationType.ManyToMany)
                    return AttributeRelationSide.N2M;

                else if (_idForVirtualRelation != null)
                    return AttributeRelationSide.One2N;

                else
                    return AttributeRelationSide.N2One;
            }
        }

        public AttributeRelationRole RoleInRelation
        {
            get { return _roleInRelation; }
            internal set { _roleInRelation = value; }
        }

        internal SchemaDataAttribute StoredInSchemaDataAttribute
        {
            get { return _storedIn; }
            set { _storedIn = value; }
        }

        public string DbColumnName
        {
            get
            {
                // Null until the attribute is mapped to a stored column; DbColumnType follows the
                // same rule.
                if (_storedIn == null)
                    return null;
                return _storedIn.Name;
            }
        }

        public string DbColumnType
        {
            get
            {
                if (_storedIn == null)
                    return null;
                return _storedIn.DataValueType;
            }
        }

        public int AttributeLength
        {
            get { return _attributeLength; }
            internal set { _attributeLength = value; }
        }

        public int Precision
        {
            internal set
            {
                // Ignored unless the type is already DecimalType, so AttributeValueType must be
                // assigned before Precision. Currency gets its precision from the type setter
                // instead.
                if (_attributeValueType == AttributeType.DecimalType)
                {
                    _precision = value;
                }
            }

            get { return _precision; }
        }

        public PickupAttribute PickupAttribute
        {
            get
            {
                ObjectClass relationOtherSide = this.RelationOtherSide;
                // Pickup when the class on the other side is a pickup value class; an attribute
                // without a resolvable other side gives NoPickup.
                return (relationOtherSide != null) && (relationOtherSide.ClassType == ObjectClassType.PickupValueClass) ? PickupAttribute.Pickup : PickupAttribute.NoPickup;
            }
        }

        public int Scale
        {
            internal set
            {

                // Same rule as Precision: only DecimalType accepts a new scale, and Currency keeps
                // the manager's value.
                if (_attributeValueType == AttributeType.DecimalType)
                {
                    _scale = value;
                }
            }

            get { return _scale; }
        }

        public AttributeAllowNull AllowNull
        {
            get { return _allowNull; }
            internal set { _allowNull = value; }
        }

        public AttributeReadOnly ReadOnly
        {
            get { return _readOnly; }
            internal set { _readOnly = value; }
        }

        public SchemaClassTable<SchemaDataIndex> BelongsToIndex
        {
            get
            {
                SchemaClassTable<SchemaDataIndex> result;
                // Created on first access and kept, so callers always get a table, while the field
                // stays null until then.
                if ((result = _belongsToIndex) == null)
                {
                    result = _belongsToIndex = new SchemaClassTable<SchemaDataIndex>(SchemaManager, false);
                }
                return result;
            }
        }

        private SPSReaderAttribute _readerAttribute;

        public SPSReaderAttribute ReaderAttribute
        {
            // Created on first access for this attribute and reused afterwards.
            get { return _readerAttribute ?? (_readerAttribute = new SPSReaderAttribute(this)); }
        }

        public override ProtectionLevel ProtectionLevel
        {
            get
            {
                return _protectionLevel;
            }
            internal set
            {
                _protectionLevel = value;
            }
        }

        public AttributeDataProtection DataProtectionIgnored
        {
            get
            {
                // Timestamp attributes are always Ignored. A language-dependent attribute uses the
                // stored field of the same-named attribute in its owner class's owner-of-language
                // class, when that exists. Otherwise this attribute's own field is returned. The
                // setter always writes the own field, so a value set here may not be what the
                // getter returns.
                if (IsTimeStamp == AttributeTimeStamp.TimeStamp)
                {
                    return AttributeDataProtection.Ignored;
                }
                else if (_languageDependent == LanguageDependent.Supported &&
                         _belongsToSchemaObjectClass != null &&
                         _belongsToSchemaObjectClass.OwnerOfLanguageClass != null &&
                         _belongsToSchemaObjectClass.OwnerOfLanguageClass.AttributeTable.Contains(Name))
                {
                    // Reads the other attribute's field rather than its property, so that
                    // attribute's own timestamp rule is not applied.
                    return _belongsToSchemaObjectClass.OwnerOfLanguageClass.AttributeTable[Name]._dataProtectionIgnored;
                }
                else
                    return _dataProtectionIgnored;
            }
            internal set
            {
                _dataProtectionIgnored = value;
            }
        }

        public static int AllowedAttributeNameLength => _allowedAttributeNameLength;

        #endregion PUBLIC-PROPERTIES

        #region TYPE-INTERFACES

        IAttribute IAttribute.IDForVirtualRelation => this.IDForVirtualRelation;

        IDataDefinition IAttribute.BelongsToSchemaObjectClass => this.BelongsToSchemaObjectClass;

        IRelation IAttribute.ImplementedRelation => this.ImplementedRelation;

        IDataDefinition IAttribute.RelationOtherSide => this.RelationOtherSide;

        IAttribute IAttribute.RelationAttributeOtherSide => this.RelationAttributeOtherSide;

        /// <summary>
        /// The as-cast yields null instead of throwing if the table type does not implement that
        /// interface.
        /// </summary>
        IDictionarySchemaBase<IIndex> IAttribute.BelongsToIndex => this.BelongsToIndex as IDictionarySchemaBase<IIndex>;

        #endregion TYPE-INTERFACES
    }
}
