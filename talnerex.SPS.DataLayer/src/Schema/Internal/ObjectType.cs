/*
 * Holds one schema type: its base class, its links to related classes (each with cardinality,
 * protection level and on-demand setting), its auto-number settings and its group membership. The
 * links live in _objectTypeToClass, and _relatedClasses mirrors their class objects for lookups by
 * id or name. AddObjectTypeToClassRelation and RemoveObjectTypeToClassRelation keep both in step,
 * while SetRelationAttributes also lists the type in the class's UsedInTypeTable. The base class
 * and the auto-number attribute are held as an id plus a cached object that getters resolve
 * through SchemaManager. GetUsedInTypeColumnName and GetUsedInTypeCondition pick how class rows
 * are tied to the type's objects, and SaveSelf writes the type's row.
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
    /// Definition of a schema type (configuration item): a base class and the classes related to
    /// it with their cardinality.
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public class ObjectType : BasicSchemaPublicClass, IConfigurationItem, IObjectGroupMemberWrite
    {
        internal const string ClassName = "BasicSchemaObjectType";
        internal const string DatabaseTable = "SchemaObjectType";
        /// <summary>
        /// Prefix of the per-type column in a class table; DefaultUsedInTypeColumnName appends the
        /// type name, so a type named "Server" gives "UsedInTypeServer".
        /// </summary>
        internal const string UsedInTypeColumnPrefix = "UsedInType";

        // Ids of the schema attributes and relations that describe types.
        internal static readonly Guid DisplayNameID = new Guid("{69814621-E23A-40DE-A018-971D1155BD2E}");
        internal static readonly Guid DisplayNameCustomId = new Guid("{C603C3BB-2666-4629-808F-6EBFEEF371BC}");
        internal static readonly Guid DisplayNameDeletedId = new Guid("{7720D6F2-3B64-4782-BE6F-178AAB3D8972}");
        internal static readonly Guid HiddenId = new Guid("{DCC17540-DB44-4DF7-828A-262AB356E99C}");
        internal static readonly Guid ObsoleteId = new Guid("{FADB3125-BABF-45F5-820D-E31DDC44009B}");
        internal static readonly Guid ProtectionLevelID = new Guid("{31654CF9-B1E0-43F7-8A06-5B757C1FD9A8}");
        internal static readonly Guid StagingId = new Guid("{2ADBCFD3-94F2-4639-9430-A21D73B75507}");
        internal static readonly Guid ArchiveSchemaID = new Guid("{F417FC4A-041F-4CBB-AE8F-A89C4A29FA53}");
        internal static readonly Guid AutoNumberAttributeRelationId = new Guid("{241D7F74-774A-453C-9322-4C37EE0A43A3}");
        internal static readonly Guid AutoNumberDigitsId = new Guid("{B3685E0D-3078-4AF7-B0ED-6DCF0753857C}");
        internal static readonly Guid AutoNumberPrefixId = new Guid("{7771FC1D-3AF7-46CD-BEF1-2FA65FE25F1B}");

        /// <summary>
        /// A type name becomes part of column names ("UsedInType" + name).
        /// </summary>
        public static int AllowedTypeNameLength => 100;

        /// <summary>
        /// Source of every cardinality, protection level and on-demand lookup below;
        /// AddObjectTypeToClassRelation keeps at most one link per related class id.
        /// </summary>
        private readonly GuidToObjectTypeToClassTable _objectTypeToClass = new GuidToObjectTypeToClassTable();
        /// <summary>
        /// Class objects of the links, kept for lookups by id or name; only links whose
        /// RelatedClass object is set put a class here.
        /// </summary>
        private readonly SchemaClassTable<ObjectClass> _relatedClasses;
        private readonly SchemaClassTable<ObjectGroup> _secondaryGroups;
        /// <summary>
        /// Set only through IObjectGroupMemberWrite.PrimaryGroupSet, so public callers see
        /// PrimaryGroup as read-only.
        /// </summary>
        private ObjectGroup _primaryGroup;
        /// <summary>
        /// The base class is kept as object and id; the id alone is enough, because the
        /// SchemaObjectClass getter fetches the object on first access.
        /// </summary>
        private ObjectClass _schemaObjectClass;
        private Guid _schemaObjectClassId;
        private ObjectAttribute _autoNumberAttribute;

        internal ObjectType(SchemaManager schemaManager)
            : base(schemaManager)
        {
            _relatedClasses = new SchemaClassTable<ObjectClass>(schemaManager, true);
            _secondaryGroups = new SchemaClassTable<ObjectGroup>(schemaManager, true);
        }

        /// <summary>
        /// Only ID and Name are set; the base class, links and auto-number settings stay empty
        /// until assigned.
        /// </summary>
        internal ObjectType(Guid id, string name, SchemaManager schemaManager)
            : this(schemaManager)
        {
            ID = id;
            Name = name;
        }

        /// <summary>
        /// Creates the schema type of a new builder type on its base class, writes its row and
        /// registers it.
        /// </summary>
        internal static ObjectType CreateNewObjectType(SPSType spsType, ObjectClass schemaObjectClass, SchemaManager schemaManager)
        {
            // Copies the builder type's settings; Staging is true only when IsInternalType equals
            // InternalType.Staging.
            var objectType = new ObjectType(spsType.ID, spsType.Name, schemaManager)
            {
                SchemaObjectClass = schemaObjectClass,
                IsSchemaObject = spsType.IsInternalType,
                ProtectionLevel = spsType.ProtectionLevel,
                HasArchiveSchema = spsType.HasArchiveSchema,
                Description = spsType.Description,
                AutoNumberDigits = spsType.AutoNumberDigits,
                AutoNumberPrefix = spsType.AutoNumberPrefix,
                Staging = spsType.IsInternalType == InternalType.Staging,
                IsFullyLoaded = true
            };
            // The row is written before the type joins ObjectTypes, so if InsertSelf throws, the
            // type is not registered.
            objectType.InsertSelf(schemaManager.WriteContext);
            schemaManager.ObjectTypes.Add(objectType);
            return objectType;
        }

        public override string InstanceClassName => ClassName;

        internal override string PrimaryTable => DatabaseTable;

        public override void AcceptVisitor(SchemaItemVisitor visitor)
        {
            visitor.Accept(this);
        }

        #region Properties

        /// <summary>
        /// The base class of the type, which holds one row per object.
        /// </summary>
        public ObjectClass SchemaObjectClass
        {
            get
            {
                // Resolves only when no object is cached, an id is set and a manager exists; while
                // the cache stays null, each call looks the class up again.
                if (_schemaObjectClass == null && _schemaObjectClassId != Guid.Empty && SchemaManager != null)
                {
                    _schemaObjectClass = SchemaManager.GetClass(_schemaObjectClassId);
                }
                return _schemaObjectClass;
            }
            internal set
            {
                _schemaObjectClass = value;
                // Setting null also clears the id, so the getter cannot resolve the old class
                // later.
                _schemaObjectClassId = value?.ID ?? Guid.Empty;
            }
        }

        internal Guid SchemaObjectClassId
        {
            get { return _schemaObjectClassId; }
            set
            {
                _schemaObjectClassId = value;
                // Drops the cached object only when it belongs to another id, so the getter
                // resolves the new id; setting the same id keeps the cache.
                if (_schemaObjectClass != null && _schemaObjectClass.ID != value) _schemaObjectClass = null;
            }
        }

        public IDataDefinition BaseDataDefinition => SchemaObjectClass;

        public bool HasArchiveSchema { get; internal set; }

        /// <summary>
        /// A simple CI type keeps its objects in the table of its base class, told apart by TypeID.
        /// </summary>
        public bool IsSimpleCi => SchemaObjectClass != null && SchemaObjectClass.ClassType == ObjectClassType.SimpleCustomTypeClass;

        public int AutoNumberDigits { get; internal set; }

        public string AutoNumberPrefix { get; internal set; }

        internal Guid AutoNumberAttributeId { get; set; }

        public ObjectAttribute AutoNumberAttribute
        {
            get
            {
                // Checks Contains first, so the indexer is used only for an id the collection
                // holds; an unknown id gives null until the attribute appears.
                if (_autoNumberAttribute == null && AutoNumberAttributeId != Guid.Empty && SchemaManager.ObjectAttributes.Contains(AutoNumberAttributeId))
                {
                    _autoNumberAttribute = SchemaManager.ObjectAttributes[AutoNumberAttributeId];
                }
                return _autoNumberAttribute;
            }
            internal set
            {
                _autoNumberAttribute = value;
                AutoNumberAttributeId = value?.ID ?? Guid.Empty;
            }
        }

        #endregion

        #region Related classes

        internal GuidToObjectTypeToClassTable ObjectTypeToClass => _objectTypeToClass;

        /// <summary>
        /// The link of the type to one of its classes (the table is keyed by link id).
        /// </summary>
        private ObjectTypeToClass LinkOf(Guid classId) => _objectTypeToClass.FirstOrDefault(l => l.RelatedClassId == classId);

        public SchemaClassTable<ObjectClass> RelatedClasses => _relatedClasses;

        /// <summary>
        /// Takes ownership of the link: it becomes part of this type, and its RelatedClassId is
        /// refreshed from RelatedClass before the duplicate lookup. An earlier link to the same
        /// class is replaced, so re-adding a class with a new cardinality updates it instead of
        /// adding a second link. A link without a RelatedClass object is stored but leaves
        /// _relatedClasses unchanged.
        /// </summary>
        internal void AddObjectTypeToClassRelation(ObjectTypeToClass link)
        {
            link.ContainingType = this;
            if (link.RelatedClass != null) link.RelatedClassId = link.RelatedClass.ID;
            ObjectTypeToClass existing = LinkOf(link.RelatedClassId);
            if (existing != null) _objectTypeToClass.Remove(existing);
            _objectTypeToClass.Add(link);
            if (link.RelatedClass != null && !_relatedClasses.Contains(link.RelatedClass.ID))
            {
                _relatedClasses.Add(link.RelatedClass);
            }
        }

        /// <summary>
        /// Removes both the link and the class entry; the class's UsedInTypeTable is left alone
        /// (RemoveRelationAttributes handles that).
        /// </summary>
        internal void RemoveObjectTypeToClassRelation(ObjectClass relatedClass)
        {
            ObjectTypeToClass link = LinkOf(relatedClass.ID);
            if (link != null) _objectTypeToClass.Remove(link);
            _relatedClasses.Remove(relatedClass.ID);
        }

        /// <summary>
        /// Links a related class back to this type: the class lists the type among the types it is
        /// used in.
        /// </summary>
        internal void SetRelationAttributes(ObjectClass relatedClass)
        {
            if (relatedClass == null) return;
            if (!relatedClass.UsedInTypeTable.Contains(ID))
            {
                relatedClass.UsedInTypeTable.Add(this);
            }
            // Re-adds the class only when a link for it exists, so a class without a link is never
            // listed as related.
            if (!_relatedClasses.Contains(relatedClass.ID) && LinkOf(relatedClass.ID) != null)
            {
                _relatedClasses.Add(relatedClass);
            }
        }

        /// <summary>
        /// Undoes SetRelationAttributes: the class no longer lists this type.
        /// </summary>
        internal void RemoveRelationAttributes(ObjectClass relatedClass)
        {
            if (relatedClass == null) return;
            relatedClass.UsedInTypeTable.Remove(ID);
            // The link in _objectTypeToClass stays, so GetCardinality and GetDataDefinitionIds
            // still report the class until RemoveObjectTypeToClassRelation runs.
            _relatedClasses.Remove(relatedClass.ID);
        }

        /// <summary>
        /// Filters links by cardinality, skipping links without a RelatedClass object. The query is
        /// lazy, so each enumeration reads the current links: links A(One), B(ZeroOrMany), C(One)
        /// with Cardinality.One give A and C.
        /// </summary>
        private IEnumerable<ObjectClass> RelatedClassesWith(params Cardinality[] cardinalities)
        {
            return _objectTypeToClass.Where(l => l.RelatedClass != null && cardinalities.Contains(l.RelatedClassCardinality)).Select(l => l.RelatedClass);
        }

        /// <summary>
        /// Builds a new table on each call; changes to it don't reach the type.
        /// </summary>
        private SchemaClassTable<ObjectClass> TableOf(IEnumerable<ObjectClass> classes)
        {
            var table = new SchemaClassTable<ObjectClass>(SchemaManager, true);
            foreach (ObjectClass objectClass in classes) table.Add(objectClass);
            return table;
        }

        /// <summary>
        /// Ids of the type's classes; only the mandatory ones (One, OneOrMany) when asked.
        /// </summary>
        public Guid[] GetClasses(bool onlyMandatory = false)
        {
            return onlyMandatory ? GetMandatoryDataDefinitionIds() : GetDataDefinitionIds();
        }

        internal IEnumerable<ObjectClass> SingleMandatoryClasses => RelatedClassesWith(Cardinality.One);

        internal IEnumerable<ObjectClass> MultiMandatoryClasses => RelatedClassesWith(Cardinality.OneOrMany);

        internal IEnumerable<ObjectClass> SingleOptionalClasses => RelatedClassesWith(Cardinality.ZeroOrOne);

        internal IEnumerable<ObjectClass> MultiOptionalClasses => RelatedClassesWith(Cardinality.ZeroOrMany);

        /// <summary>
        /// Each access builds a fresh table through TableOf, unlike the lazy internal enumerations
        /// above.
        /// </summary>
        public SchemaClassTable<ObjectClass> RelatedClassesSingleMandatory => TableOf(RelatedClassesWith(Cardinality.One));

        public SchemaClassTable<ObjectClass> RelatedClassesMultiMandatory => TableOf(RelatedClassesWith(Cardinality.OneOrMany));

        public SchemaClassTable<ObjectClass> RelatedClassesSingleOptional => TableOf(RelatedClassesWith(Cardinality.ZeroOrOne));

        public SchemaClassTable<ObjectClass> RelatedClassesMultiOptional => TableOf(RelatedClassesWith(Cardinality.ZeroOrMany));

        public Cardinality GetCardinality(Guid ddId)
        {
            // No link for the id gives NotDefined; likewise NotSet and the zero value of
            // OnDemandLoad in the two lookups below.
            return LinkOf(ddId)?.RelatedClassCardinality ?? Cardinality.NotDefined;
        }

        public Cardinality GetCardinality(IDataDefinition dataDefinition) => GetCardinality(dataDefinition.ID);

        public OnDemandLoad GetOnDemandLoad(Guid ddId)
        {
            return LinkOf(ddId)?.OnDemandLoad ?? default(OnDemandLoad);
        }

        public ProtectionLevel GetProtectionLevelForDataDefinition(Guid ddId)
        {
            return LinkOf(ddId)?.ProtectionLevel ?? ProtectionLevel.NotSet;
        }

        internal ProtectionLevel GetProtectionLevelForClass(Guid classId) => GetProtectionLevelForDataDefinition(classId);

        /// <summary>
        /// The condition that selects the rows of a class that belong to objects of this type:
        /// the type id for classes shared by several types (and the base of a simple CI type),
        /// else a set type column.
        /// </summary>
        internal BaseExpression GetUsedInTypeCondition(IDataDefinition objectClass)
        {
            // Shared rows are told apart by the type id column, for example TypeID = this type's
            // ID; otherwise the column from GetUsedInTypeColumnName must be non-null. Both paths
            // index AttributeTable by column name, so the class must have that column.
            if (objectClass.HasCommonClassSchema || (IsSimpleCi && objectClass.ID == SchemaObjectClassId))
            {
                return new BinaryOperatorExpression(OperatorType.Compare, BinaryOperatorSubType.Equal)
                {
                    LeftExpression = AttributeExpression.BuildFromSchemaObjectAttribute(objectClass.AttributeTable[SchemaManager.CommonClassSchemaTypeIDColumnName]),
                    RightExpression = new LiteralExpression(ID, Query.AttributeType.GuidType)
                };
            }
            return new UnaryOperatorExpression(OperatorType.LogicalIsNull, UnaryOperatorSubType.IsNotNull)
            {
                Expression = AttributeExpression.BuildFromSchemaObjectAttribute(objectClass.AttributeTable[GetUsedInTypeColumnName(objectClass)])
            };
        }

        /// <summary>
        /// Reads only RelatedClassId, so links without a RelatedClass object are included here,
        /// unlike in the class tables above.
        /// </summary>
        public Guid[] GetDataDefinitionIds() => _objectTypeToClass.Select(l => l.RelatedClassId).ToArray();

        public Guid[] GetMandatoryDataDefinitionIds() => _objectTypeToClass
            .Where(l => l.RelatedClassCardinality == Cardinality.One || l.RelatedClassCardinality == Cardinality.OneOrMany)
            .Select(l => l.RelatedClassId).ToArray();

        public IDictionaryBase<string, IMetaInfo> GetMetaInfoForClass(Guid ddId)
        {
            // Null when there is no link or the link has no class object.
            return LinkOf(ddId)?.RelatedClass?.MetaInfo;
        }

        /// <summary>
        /// The attributes of the type's classes that link their rows to the type's objects.
        /// </summary>
        public SchemaClassTable<ObjectAttribute> ObjectTypeToClassAttributes
        {
            get
            {
                var table = new SchemaClassTable<ObjectAttribute>(SchemaManager, false);
                // Only classes in _relatedClasses that hold the column are included. For a simple
                // class the column is "ID", so that class's ID attribute is listed.
                foreach (ObjectClass objectClass in _relatedClasses)
                {
                    string columnName = GetUsedInTypeColumnName(objectClass);
                    if (objectClass.AttributeTable.Contains(columnName)) table.Add(objectClass.AttributeTable[columnName]);
                }
                return table;
            }
        }

        #endregion

        #region Column names

        /// <summary>
        /// The column of a class that holds the id of the object of this type: "UsedInType" plus
        /// the type name.
        /// </summary>
        public string DefaultUsedInTypeColumnName => UsedInTypeColumnPrefix + Name;

        /// <summary>
        /// Common classes hold the rows of several types in one "UsedInType" column (the type is in
        /// "TypeID"); simple classes, whose row is the object itself, use their "ID"; every other
        /// class has one column per type.
        /// </summary>
        public string GetUsedInTypeColumnName(IDataDefinition forDd)
        {
            // With no class, falls back to the per-type column.
            if (forDd == null) return DefaultUsedInTypeColumnName;
            switch (forDd.ClassType)
            {
                case ObjectClassType.CustomCommonClass:
                    return SchemaManager.CommonClassUsedInTypeColumnName;
                case ObjectClassType.SimpleCustomCommonClass:
                case ObjectClassType.SimpleCustomTypeClass:
                    return "ID";
                default:
                    return DefaultUsedInTypeColumnName;
            }
        }

        public string GetUsedInTypeColumnName(string forDdName)
        {
            // Looks among the related classes by name first, then asks the schema manager; if
            // neither finds it, a null class gives the default column.
            ObjectClass objectClass = _relatedClasses.Contains(forDdName) ? _relatedClasses[forDdName] : SchemaManager.GetClass(forDdName);
            return GetUsedInTypeColumnName(objectClass);
        }

        public string GetTypeIDColumnName(IDataDefinition forDd)
        {
            // A type id column exists only where several types share rows: common-schema classes
            // and simple CI base classes. Null means the class has no such column.
            return forDd != null && (forDd.HasCommonClassSchema || forDd.ClassType == ObjectClassType.SimpleCustomTypeClass)
                ? SchemaManager.CommonClassSchemaTypeIDColumnName : null;
        }

        #endregion

        #region Groups

        public ObjectGroup PrimaryGroup => _primaryGroup;

        ObjectGroup IObjectGroupMemberWrite.PrimaryGroupSet { set { _primaryGroup = value; } }

        public SchemaClassTable<ObjectGroup> SecondaryGroups => _secondaryGroups;

        /// <summary>
        /// Writes the member's own row into a schema data set (e.g. for an export).
        /// </summary>
        void IObjectGroupMemberWrite.SaveSelf(SchemaDataSet dataSet)
        {
            // Writes into the given data set through a DataSetWriteContext instead of the
            // manager's write context used by CreateNewObjectType.
            InsertSelf(new DataSetWriteContext(dataSet));
        }

        #endregion

        /// <summary>
        /// Each column is written only when the writer has it, so a table lacking a column still
        /// takes the row. An empty auto-number attribute id is written as null rather than an empty
        /// Guid, and ArchiveSchema is written as 1 or 0.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            WritePublicInfo(writer);
            if (writer.HasColumn("DefiningSchemaObjectClass")) writer.Write("DefiningSchemaObjectClass", SchemaObjectClassId);
            if (writer.HasColumn("AutoNumberDigit")) writer.Write("AutoNumberDigit", AutoNumberDigits);
            if (writer.HasColumn("AutoNumberPrefix")) writer.Write("AutoNumberPrefix", AutoNumberPrefix);
            if (writer.HasColumn("AutoNumberAttribute")) writer.Write("AutoNumberAttribute", AutoNumberAttributeId == Guid.Empty ? (object)null : AutoNumberAttributeId);
            if (writer.HasColumn("ArchiveSchema")) writer.Write("ArchiveSchema", HasArchiveSchema ? 1 : 0);
        }

        #region Interfaces

        /// <summary>
        /// The IConfigurationItem view exposes the same data; its ObjectTypeToClass copies the
        /// links into a new array on every call.
        /// </summary>
        IAttribute IConfigurationItem.AutoNumberAttribute => AutoNumberAttribute;

        IDictionarySchemaBase<IDataDefinition> IConfigurationItem.RelatedClasses => _relatedClasses;

        IDictionarySchemaBase<IDataDefinition> IConfigurationItem.RelatedClassesSingleMandatory => RelatedClassesSingleMandatory;

        IDictionarySchemaBase<IDataDefinition> IConfigurationItem.RelatedClassesMultiMandatory => RelatedClassesMultiMandatory;

        IDictionarySchemaBase<IDataDefinition> IConfigurationItem.RelatedClassesSingleOptional => RelatedClassesSingleOptional;

        IDictionarySchemaBase<IDataDefinition> IConfigurationItem.RelatedClassesMultiOptional => RelatedClassesMultiOptional;

        IConfigurationItemToDataDefinition[] IConfigurationItem.ObjectTypeToClass => _objectTypeToClass.Cast<IConfigurationItemToDataDefinition>().ToArray();

        IDictionarySchemaBase<IAttribute> IConfigurationItem.ObjectTypeToClassAttributes => ObjectTypeToClassAttributes;

        #endregion
    }
}
