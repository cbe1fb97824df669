/*
 * Holds one schema row that ties a containing object type to a related object class, along with a
 * cardinality, a defining class, an on-demand-load flag and a protection level. The static factory
 * fills every field and then calls InsertSelf with the write context. SaveSelf later turns the
 * fields into named column values for the SchemaObjectTypeToClass table.
 */
using System;
using JetBrains.Annotations;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    internal class ObjectTypeToClass : BasicSchemaClass, IConfigurationItemToDataDefinition, ISchemaClassTableMember
    {
        #region Const

        public const string ClassName = "BasicSchemaObjectTypeToClass";
        internal static readonly Guid ProtectionLevelID = new Guid("{27D95ED5-B824-4e9e-B926-71C700E5EC2B}");
        internal static readonly Guid OnDemandLoadId = new Guid("{408A00EF-023D-4ad6-8B01-6F03BD55201A}");

        #endregion Const

        #region Private members

        private ObjectClass _schemaObjectClass;
        private ObjectClass _relatedClass;
        private Guid _relatedClassId;
        private Cardinality _relatedClassCardinality;
        private ObjectType _containingType;
        private ProtectionLevel _protectionLevel;
        private OnDemandLoad _onDemandLoad;

        #endregion Private members

        [NotNull]
        public static ObjectTypeToClass CreateNewObjectTypeToClass(Guid id, ISchemaWriteContext context, ObjectClass relatedClass,
            ObjectType containingType, Cardinality cardinality, ObjectClass definingSchemaObjectClass, OnDemandLoad onDemandLoad, ProtectionLevel protectionLevel, SchemaManager schemaManager)
        {
            // RelatedClass and RelatedClassCardinality are set through their setters and the rest
            // straight into fields. InsertSelf runs only after all of them are assigned.
            ObjectTypeToClass otc = new ObjectTypeToClass(id, schemaManager)
            {
                RelatedClass = relatedClass,
                RelatedClassCardinality = cardinality,
                _schemaObjectClass = definingSchemaObjectClass,
                _containingType = containingType,
                _protectionLevel = protectionLevel,
                _onDemandLoad = onDemandLoad
            };
            otc.InsertSelf(context);
            return otc;
        }

        /// <summary>
        /// The null passed as the second base argument is handed to the base class unchanged.
        /// </summary>
        private ObjectTypeToClass(Guid id, SchemaManager schemaManager)
            : base(id, null, schemaManager)
        {
        }

        /// <summary>
        /// Leaves every field at its default, so callers must fill the object through the internal
        /// setters before SaveSelf can run.
        /// </summary>
        internal ObjectTypeToClass(SchemaManager schemaManager)
            : base(schemaManager) { }

        #region DataLayer-Implementierung

        /// <summary>
        /// Write-only, and it sets the same field that SaveSelf reads for RelatedSchemaObjectType.
        /// </summary>
        internal ObjectType ContainingType
        {
            set
            {
                _containingType = value;
            }
        }

        internal override void WriteBasicSchemaInfo(ISchemaRowWriter writer)
        {
            writer.Write("ID", ID);
        }

        /// <summary>
        /// Reads .ID from _containingType, _relatedClass and _schemaObjectClass, so all three must
        /// be non-null here. Enum values are written as their int values.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            writer.Write("RelatedSchemaObjectType", _containingType.ID);
            writer.Write("RelatedSchemaObjectClass", _relatedClass.ID);
            writer.Write("Cardinality", (int)_relatedClassCardinality);
            // The optional columns are written only when the writer reports them, so a row can
            // still be saved to a table that lacks either column.
            if (writer.HasColumn("OnDemandLoad"))
            {
                writer.Write("OnDemandLoad", (int)_onDemandLoad);
            }
            writer.Write("DefiningSchemaObjectClass", _schemaObjectClass.ID);
            if (writer.HasColumn("ProtectionLevel"))
            {
                writer.Write("ProtectionLevel", (int)_protectionLevel);
            }
        }

        public override string InstanceClassName => ClassName;
        internal override string SqlTableName => "SchemaObjectTypeToClass";

        #endregion DataLayer-Implementierung

        #region Interface-Implementierungen

        #region Interface IConfigurationItemToDataDefinition

        public ObjectClass RelatedClass
        {
            get { return _relatedClass; }
            internal set { _relatedClass = value; }
        }

        /// <summary>
        /// Prefers the resolved class's ID. For example, while RelatedClass is null the getter
        /// returns the stored _relatedClassId, but once RelatedClass is set, a value given to this
        /// setter is ignored by the getter.
        /// </summary>
        internal Guid RelatedClassId
        {
            get { return RelatedClass != null ? RelatedClass.ID : _relatedClassId; }
            set { this._relatedClassId = value; }
        }

        IDataDefinition IConfigurationItemToDataDefinition.RelatedDataDefinition => RelatedClass;

        public Cardinality RelatedClassCardinality
        {
            get { return _relatedClassCardinality; }
            internal set { _relatedClassCardinality = value; }
        }

        public ObjectClass SchemaObjectClass
        {
            get { return _schemaObjectClass; }
            internal set { _schemaObjectClass = value; }
        }

        public OnDemandLoad OnDemandLoad
        {
            get => _onDemandLoad;
            internal set => _onDemandLoad = value;
        }

        public ProtectionLevel ProtectionLevel
        {
            get => _protectionLevel;
            internal set => _protectionLevel = value;
        }

        #endregion Interface IConfigurationItemToDataDefinition

        /// <summary>
        /// These IDs are separate from the _containingType and _schemaObjectClass fields. SaveSelf
        /// reads those fields rather than these properties.
        /// </summary>
        public Guid ContainingTypeId { get; internal set; }
        public Guid SchemaObjectClassId { get; internal set; }

        #endregion Interface-Implementierungen
    }
}
