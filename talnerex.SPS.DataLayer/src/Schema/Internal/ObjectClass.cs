using System;
using System.Diagnostics;
using System.Linq;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Definition of a schema class: a data definition with its attributes, stored in its tables.
    /// </summary>
    [DebuggerDisplay("Name={Name}, ClassType={ClassType}")]
    public class ObjectClass : BasicSchemaPublicClass, IDataDefinition, IObjectGroupMemberWrite
    {
        internal const string ClassName = "BasicSchemaObjectClass";
        internal const string DatabaseTable = "SchemaObjectClass";

        // Ids of the schema attributes and relations that describe classes.
        internal static readonly Guid DiplayNameID = new Guid("{6FCEF3FE-5CB6-49DE-9FA4-14970ED78321}");
        internal static readonly Guid DiplayNameCustomId = new Guid("{F2810CA3-5752-4C77-B9DF-3343067ABD77}");
        internal static readonly Guid DiplayNameDeletedId = new Guid("{6A5E05E4-9A51-4E40-BB67-8D9ACA3BB73A}");
        internal static readonly Guid DisableHistoryID = new Guid("{B6F8BF78-DF65-4BA4-8247-E6EA1137C551}");
        internal static readonly Guid HiddenId = new Guid("{C41C86B6-FD6A-4F10-8704-BBCDE7F1CBAB}");
        internal static readonly Guid ObsoleteId = new Guid("{06633EAF-E6CF-4CDF-A7AF-CD4632F9EF7B}");
        internal static readonly Guid ProtectionLevelID = new Guid("{0502BA8A-EDBF-41F9-8399-4799BB1ADADC}");
        internal static readonly Guid StagingId = new Guid("{4A9B6048-7735-45E3-BAD8-6048E31B6F9E}");
        internal static readonly Guid ArchiveSchemaID = new Guid("{1E1FA818-2D54-407F-8C05-038A8DD40FAF}");
        internal static readonly Guid LanguageClassRelationID = new Guid("{E0BF6E4A-5DB5-44B2-B009-92DE2D7677AE}");
        internal static readonly Guid ReferenceClassRelationID = new Guid("{E002CDCA-E6B2-4AF8-82F6-913E77E95BA8}");

        /// <summary>
        /// A class name is a table name; it leaves room for the suffixes of the class's other
        /// tables ("-CI", archive relation tables).
        /// </summary>
        public static int AllowedClassNameLength => 100;

        private readonly SchemaClassTable<ObjectAttribute> _attributeTable;
        private readonly SchemaClassTable<ObjectAttribute> _relatedAttributesTable;
        private readonly SchemaClassTable<ObjectType> _usedInTypeTable;
        private readonly SchemaClassTable<ObjectGroup> _secondaryGroups;
        private readonly SchemaClassTable<ObjectClass> _resultSetClasses;
        private ObjectGroup _primaryGroup;
        private ObjectClass _ownerOfLanguageClass;

        internal ObjectClass(SchemaManager schemaManager)
            : base(schemaManager)
        {
            _attributeTable = new SchemaClassTable<ObjectAttribute>(schemaManager, true);
            _relatedAttributesTable = new SchemaClassTable<ObjectAttribute>(schemaManager, false);
            _usedInTypeTable = new SchemaClassTable<ObjectType>(schemaManager, true);
            _secondaryGroups = new SchemaClassTable<ObjectGroup>(schemaManager, true);
            _resultSetClasses = new SchemaClassTable<ObjectClass>(schemaManager, true);
        }

        /// <summary>
        /// Creates the schema class of a new builder class and writes its row.
        /// </summary>
        internal static ObjectClass CreateNewObjectClass(SPSClass spsClass, ISchemaWriteContext context, SchemaManager schemaManager)
        {
            var objectClass = new ObjectClass(spsClass.ID, spsClass.Name, schemaManager)
            {
                ClassType = spsClass.ClassType,
                IsSchemaObject = spsClass.IsInternalType,
                ProtectionLevel = spsClass.ProtectionLevel,
                ReferenceClassID = spsClass.ReferenceClassID,
                LanguageClassID = spsClass.LanguageClassID,
                DisableHistory = spsClass.DisableHistory,
                Description = spsClass.Description,
                Staging = spsClass.IsInternalType == InternalType.Staging,
                IsFullyLoaded = true
            };
            objectClass.InsertSelf(context);
            return objectClass;
        }

        internal ObjectClass(Guid id, string name, SchemaManager schemaManager)
            : this(schemaManager)
        {
            ID = id;
            Name = name;
        }

        public override string InstanceClassName => ClassName;

        internal override string PrimaryTable => DatabaseTable;

        public override void AcceptVisitor(SchemaItemVisitor visitor)
        {
            visitor.Accept(this);
        }

        #region Properties

        public ObjectClassType ClassType { get; internal set; }

        public Guid ReferenceClassID { get; internal set; }

        public Guid LanguageClassID { get; internal set; }

        public bool DisableHistory { get; internal set; }

        public bool HasArchiveSchema { get; internal set; }

        public SchemaClassTable<ObjectAttribute> AttributeTable => _attributeTable;

        public SchemaClassTable<ObjectAttribute> RelatedAttributesTable => _relatedAttributesTable;

        public SchemaClassTable<ObjectType> UsedInTypeTable => _usedInTypeTable;

        /// <summary>
        /// The class that holds the language dependent values of this class, if any.
        /// </summary>
        public ObjectClass LanguageDataDefinition => LanguageClassID == Guid.Empty ? null : SchemaManager.GetClass(LanguageClassID);

        /// <summary>
        /// For a language class: the class whose language values it holds.
        /// </summary>
        public ObjectClass OwnerOfLanguageClass
        {
            get { return _ownerOfLanguageClass; }
            internal set { _ownerOfLanguageClass = value; }
        }

        public Guid OwnerOfLanguageClassID => _ownerOfLanguageClass?.ID ?? Guid.Empty;

        public bool IsTypeClass => ClassType == ObjectClassType.CustomTypeClass || ClassType == ObjectClassType.BasicSchemaTypeClass || ClassType == ObjectClassType.SimpleCustomTypeClass;

        /// <summary>
        /// The type that this class defines (the type whose schema object class it is).
        /// </summary>
        public ObjectType DefinedConfigurationItem => SchemaManager.ObjectTypes.Find(t => t.SchemaObjectClassId == ID);

        public ObjectType DefinedObjectType => DefinedConfigurationItem;

        /// <summary>
        /// For a class that others build query results on: the query result classes referring to
        /// it.
        /// </summary>
        internal SchemaClassTable<ObjectClass> ResultSetClasses => _resultSetClasses;

        public bool HasCommonClassSchema => ClassType == ObjectClassType.CustomCommonClass || ClassType == ObjectClassType.SimpleCustomCommonClass;

        /// <summary>
        /// True when some type holds this class more than once.
        /// </summary>
        public bool IsUsedMultipleInAnyType => _usedInTypeTable.Any(t => t.GetCardinality(ID) == Cardinality.OneOrMany || t.GetCardinality(ID) == Cardinality.ZeroOrMany);

        /// <summary>
        /// The attribute that holds the value of a pickup class.
        /// </summary>
        public ObjectAttribute GetPickupValueAttribute => ClassType == ObjectClassType.PickupValueClass && _attributeTable.Contains("Value") ? _attributeTable["Value"] : null;

        #endregion

        #region Tables

        /// <summary>
        /// The table that holds the rows of the class: the primary table among the tables its
        /// attributes are stored in, else the first of them, else the schema table of its name.
        /// </summary>
        internal SchemaDataTable FirstTable
        {
            get
            {
                SchemaDataTable first = null;
                foreach (ObjectAttribute attribute in _attributeTable)
                {
                    SchemaDataTable table = attribute.StoredInSchemaDataAttribute?.StoredInSchemaDataTable;
                    if (table == null) continue;
                    if (table.IsPrimaryTable == SchemaDataTable.TableType.PrimaryTable) return table;
                    if (first == null) first = table;
                }
                if (first == null && SchemaManager.DataTableTable != null && SchemaManager.DataTableTable.Contains(Name))
                {
                    first = SchemaManager.DataTableTable[Name];
                }
                return first;
            }
        }

        public string MainTableName => FirstTable?.Name ?? Name;

        public string MainTableDatabaseSchema => FirstTable?.StoredIn?.DatabaseSchema ?? "dbo";

        public string MainTableDatabaseName => FirstTable?.StoredIn?.DatabaseName;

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
            InsertSelf(new DataSetWriteContext(dataSet));
        }

        #endregion

        /// <summary>
        /// The name of the column that links rows of this class to the object of the given type.
        /// </summary>
        public string GetUsedInTypeColumnName(IConfigurationItem forType)
        {
            return forType.GetUsedInTypeColumnName(this);
        }

        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            WritePublicInfo(writer);
            if (writer.HasColumn("ClassType")) writer.Write("ClassType", ClassType);
            if (writer.HasColumn("ReferenceClass")) writer.Write("ReferenceClass", ReferenceClassID == Guid.Empty ? (object)null : ReferenceClassID);
            if (writer.HasColumn("LanguageClass")) writer.Write("LanguageClass", LanguageClassID == Guid.Empty ? (object)null : LanguageClassID);
            if (writer.HasColumn("DisableHistory")) writer.Write("DisableHistory", DisableHistory ? 1 : 0);
            if (writer.HasColumn("ArchiveSchema")) writer.Write("ArchiveSchema", HasArchiveSchema ? 1 : 0);
        }

        #region Interfaces

        IDictionarySchemaBase<IAttribute> IDataDefinition.AttributeTable => _attributeTable;

        IAttribute IDataDefinition.GetPickupValueAttribute => GetPickupValueAttribute;

        IDictionarySchemaBase<IAttribute> IDataDefinition.RelatedAttributesTable => _relatedAttributesTable;

        IDictionarySchemaBase<IConfigurationItem> IDataDefinition.UsedInTypeTable => _usedInTypeTable;

        IDataDefinition IDataDefinition.LanguageDataDefinition => LanguageDataDefinition;

        IDataDefinition IDataDefinition.OwnerOfLanguageClass => OwnerOfLanguageClass;

        IConfigurationItem IDataDefinition.DefinedConfigurationItem => DefinedConfigurationItem;

        #endregion
    }
}
