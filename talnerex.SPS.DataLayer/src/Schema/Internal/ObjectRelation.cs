/*
 * Models one schema relation between an attribute on a left class and an attribute on a right
 * class. For many-to-many relations it also holds the two attributes of a linking class.
 * CreateNewRelationType builds a new relation, fills in the ID links of virtual attributes,
 * inserts its row and adds each side's attribute to the opposite class's related-attribute table.
 * Relations read back from storage start with no attributes and resolve them from stored IDs the
 * first time a public attribute getter runs. Each attached attribute is marked with its role, and
 * an attribute shared by several relations drops to a multi-relation role with no single owner.
 */
using System;
using System.Diagnostics;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// The debugger view shows Class.Attribute for both sides and the type relation. It reads the
    /// private fields, so viewing it does not trigger lazy loading.
    /// </summary>
    [DebuggerDisplay("Relation {_leftAttribute.BelongsToSchemaObjectClass.Name}.{_leftAttribute.Name}:{_rightAttribute.BelongsToSchemaObjectClass.Name}.{_rightAttribute.Name}, Type={_typeRelation}")]
    public class ObjectRelation : BasicSchemaPublicClass, IRelation
    {
        #region Constants 
        /// <summary>
        /// Returned by InstanceClassName.
        /// </summary>
        internal const string ClassName = "BasicSchemaObjectRelation";

        /// <summary>
        /// Returned by PrimaryTable.
        /// </summary>
        internal const string DatabaseTable = "SchemaObjectRelation";

        #endregion

        #region Constructors
        /// <summary>
        /// Builds, persists and registers a new relation. The constructor first applies the
        /// defaults AddRelation and NoCascade and registers the relation once. The values passed
        /// here then overwrite those defaults before the row is inserted.
        /// </summary>
        internal static ObjectRelation CreateNewRelationType(
            Guid id,
            string name,
            ISchemaWriteContext context,
            ObjectAttribute leftAttribute,
            ObjectAttribute leftNMAttribute,
            ObjectAttribute rightAttribute,
            ObjectAttribute rightNMAttribute,
            ObjectRelationType relationClass,
            DBRelation dbRelation,
            RelationCascade relationCascade,
            InternalType isSchemaObject,
            SchemaManager schemaManager)
        {
            ObjectRelation objectRelation = new ObjectRelation(id, name, leftAttribute, leftNMAttribute, rightAttribute, rightNMAttribute, relationClass, schemaManager);
            objectRelation._dbRelation = dbRelation;
            objectRelation._relationCascade = relationCascade;
            // IsSchemaObject is assigned after construction, so this assignment replaces any
            // BasicInternal override from the constructor's AddRelationToClasses call. The second
            // AddRelationToClasses call below applies that override again.
            objectRelation.IsSchemaObject = isSchemaObject;
            // Staging follows the requested type, not the overridden one. For example, a Staging
            // request with a BasicSchemaClass on either side gives Staging = true, while
            // IsSchemaObject ends up as BasicInternal.
            objectRelation.Staging = isSchemaObject == InternalType.Staging;
            // Virtual Attributes need an IDAttribute if relation non exsits
            if (leftAttribute.IsVirtual && leftAttribute.IDForVirtualRelation == null)
            {
                // selbst setzen
                leftAttribute.IDForVirtualRelation = leftAttribute.BelongsToSchemaObjectClass.AttributeTable["ID"];
            }

            // The right side gets the same fallback: a virtual attribute without its own ID link
            // points at its class's attribute named "ID". SaveAdditionalInfo later writes this
            // link and needs it to be non-null.
            if (rightAttribute.IsVirtual && rightAttribute.IDForVirtualRelation == null)
            {
                rightAttribute.IDForVirtualRelation = rightAttribute.BelongsToSchemaObjectClass.AttributeTable["ID"];
            }

            objectRelation.InsertSelf(context);
            // This runs after IsSchemaObject is set above, so the BasicInternal override for basic
            // schema classes wins over the requested type.
            objectRelation.AddRelationToClasses();

            return objectRelation;
        }

        /// <summary>
        /// Used for relations loaded from storage. Every attribute field stays null, so the public
        /// getters later resolve them from LeftAttributeId, RightAttributeId and the NM ids through
        /// LoadRelatedClasses.
        /// </summary>
        internal ObjectRelation(SchemaManager schemaManager)
            : base(schemaManager)
        {
            // nothing to do
        }

        /// <summary>
        /// Applies the default DB relation and cascade, attaches and marks the left and right
        /// attributes, and registers the relation with both classes. NM attributes are kept only
        /// for ManyToMany; for any other relation class the NM arguments are ignored and the fields
        /// stay null.
        /// </summary>
        internal ObjectRelation(Guid id, string name, ObjectAttribute leftAttribute, ObjectAttribute leftNMAttribute,
                                ObjectAttribute rightAttribute, ObjectAttribute rightNMAttribute, ObjectRelationType relationClass,
                                SchemaManager schemaManager)
            : base(id, name, schemaManager)
        {
            _dbRelation = DBRelation.AddRelation;
            _relationCascade = RelationCascade.NoCascade;
            _leftAttribute = leftAttribute;
            SetLeftAttributeRelationRole();
            _typeRelation = TypeRelation.NoTypeRelation;
            _rightAttribute = rightAttribute;
            SetRightAttributeRelationRole();

            // LeftNM/RightNM Attribute must be set if Manytomany
            if (relationClass == ObjectRelationType.ManyToMany)
            {
                _leftNMAttribute = leftNMAttribute;
                SetLeftNMRelationRole();
                _rightNMAttribute = rightNMAttribute;
                SetRightNMRelationRole();
            }
            _relationClass = relationClass;
            // Adds each attribute to the opposite class's related-attribute table. Duplicates are
            // skipped by ID, so a repeated call adds nothing.
            AddRelationToClasses();
        }

        /// <summary>
        /// Marks the right NM attribute as the right side and makes this relation its owner. It has
        /// no multi-relation check, so it claims a non-null attribute unconditionally. It throws
        /// when no right NM attribute is set.
        /// </summary>
        internal void SetRightNMRelationRole()
        {
            if (_rightNMAttribute != null)
            {
                _rightNMAttribute.RoleInRelation = AttributeRelationRole.RightSide;
                _rightNMAttribute.ImplementedRelation = this;
            }
            else
                throw new SPSSchemaBuilderException(typeof(ObjectRelation), "NMRelationWithoutRightNMAttribute");
        }

        /// <summary>
        /// Left counterpart of SetRightNMRelationRole. It claims the attribute the same way and
        /// throws the same way when the attribute is missing.
        /// </summary>
        internal void SetLeftNMRelationRole()
        {
            if (_leftNMAttribute != null)
            {
                _leftNMAttribute.RoleInRelation = AttributeRelationRole.LeftSide;
                _leftNMAttribute.ImplementedRelation = this;
            }
            else
                throw new SPSSchemaBuilderException(typeof(ObjectRelation), "NMRelationWithoutLeftNMAttribute");
        }

        /// <summary>
        /// Claims the right attribute unless another relation already owns it; the attribute must
        /// be non-null. The test reads as (owned by another relation) || (already MultiRelation).
        /// For example, relation A claims an attribute (owner A, RightSide). Relation B then sees
        /// owner A, clears the owner and sets MultiRelation, and any later relation sees
        /// MultiRelation and keeps it. Calling this again on the same relation keeps the claim,
        /// because the owner equals this.
        /// </summary>
        internal void SetRightAttributeRelationRole()
        {
            if (_rightAttribute.ImplementedRelation != this && _rightAttribute.ImplementedRelation != null || _rightAttribute.RoleInRelation == AttributeRelationRole.MultiRelation)
            {
                _rightAttribute.ImplementedRelation = null; // cannot be defined
                _rightAttribute.RoleInRelation = AttributeRelationRole.MultiRelation;
            }
            else
            {
                _rightAttribute.ImplementedRelation = this; // can be defined
                _rightAttribute.RoleInRelation = AttributeRelationRole.RightSide;
            }
        }

        /// <summary>
        /// Same rule for the left attribute, which must be non-null; a successful claim assigns
        /// LeftSide.
        /// </summary>
        internal void SetLeftAttributeRelationRole()
        {
            if (_leftAttribute.ImplementedRelation != this && _leftAttribute.ImplementedRelation != null || _leftAttribute.RoleInRelation == AttributeRelationRole.MultiRelation)
            {
                _leftAttribute.ImplementedRelation = null; // cannot be defined
                _leftAttribute.RoleInRelation = AttributeRelationRole.MultiRelation;
            }
            else
            {
                _leftAttribute.ImplementedRelation = this; // can be defined
                _leftAttribute.RoleInRelation = AttributeRelationRole.LeftSide;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Double dispatch: hands this relation to the visitor's overload for ObjectRelation.
        /// </summary>
        public override void AcceptVisitor(SchemaItemVisitor visitor)
        {
            visitor.Accept(this);
        }

        // a new relation will be added on creation
        private void AddRelationToClasses()
        {
            // Does nothing until both attributes are known, so a setter call made while the other
            // side is still null registers nothing.
            if (_leftAttribute != null && _rightAttribute != null)
            {
                ObjectClass leftObjectClass = _leftAttribute.BelongsToSchemaObjectClass;
                ObjectClass rightObjectClass = _rightAttribute.BelongsToSchemaObjectClass;
                // The check is by attribute ID, so the calls from the constructor and from
                // CreateNewRelationType add each attribute only once.
                if (!leftObjectClass.RelatedAttributesTable.Contains(_rightAttribute.ID))
                    leftObjectClass.RelatedAttributesTable.Add(_rightAttribute);
                if (!rightObjectClass.RelatedAttributesTable.Contains(_leftAttribute.ID))
                    rightObjectClass.RelatedAttributesTable.Add(_leftAttribute);

                // unless both classes are schema object classes the relation is only a basic relation
                if (!(leftObjectClass.ClassType != ObjectClassType.BasicSchemaClass
                    && leftObjectClass.ClassType != ObjectClassType.BasicSchemaTypeClass
                    && rightObjectClass.ClassType != ObjectClassType.BasicSchemaClass)
                    || rightObjectClass.ClassType == ObjectClassType.BasicSchemaTypeClass)
                {
                    // The condition expands to: either class is a BasicSchemaClass or a
                    // BasicSchemaTypeClass. It can only set BasicInternal; a relation between two
                    // classes of other types keeps whatever IsSchemaObject already holds.
                    IsSchemaObject = InternalType.BasicInternal;
                }
            }
        }

        /// <summary>
        /// Undoes the related-attribute registration before the base deletion runs. It reads the
        /// fields, not the properties, so an unresolved relation skips this cleanup instead of
        /// loading its classes.
        /// </summary>
        internal override void DeleteSelf(ISchemaWriteContext context)
        {
            if (_leftAttribute != null && _rightAttribute != null)
            {
                ObjectClass leftObjectClass = _leftAttribute.BelongsToSchemaObjectClass;
                ObjectClass rightObjectClass = _rightAttribute.BelongsToSchemaObjectClass;
                if (leftObjectClass.RelatedAttributesTable.Contains(_rightAttribute.ID))
                    leftObjectClass.RelatedAttributesTable.Remove(_rightAttribute.ID);
                if (rightObjectClass.RelatedAttributesTable.Contains(_leftAttribute.ID))
                    rightObjectClass.RelatedAttributesTable.Remove(_leftAttribute.ID);
            }
            base.DeleteSelf(context);
        }

        
        /// <summary>
        /// Writes the relation row. The left and right attributes must be present for their IDs to
        /// be written. The NM IDs are written as null for relations without NM attributes.
        /// </summary>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            UpdateWriter(writer, "RelationClass", _relationClass);
            UpdateWriter(writer, "LeftAttribute", _leftAttribute.ID);
            UpdateWriter(writer, "RightAttribute", _rightAttribute.ID);
            UpdateWriter(writer, "LeftNMAttribute", LeftNMAttribute != null ? (object)_leftNMAttribute.ID : null);
            UpdateWriter(writer, "RightNMAttribute", _rightNMAttribute != null ? (object)_rightNMAttribute.ID : null);
            UpdateWriter(writer, "DBLeftRelationName", DBLeftRelationName);
            UpdateWriter(writer, "DBRightRelationName", DBRightRelationName);
            UpdateWriter(writer, "DBRelationName", DBRelationName);
            
            // DBRelation, ProtectionLevel and RelationCascade are written only when the writer
            // reports that column, so a row layout lacking them still saves the other values.
            if (writer.HasColumn("DBRelation"))
                UpdateWriter(writer, "DBRelation", _dbRelation);
            if (writer.HasColumn("ProtectionLevel"))
                UpdateWriter(writer, "ProtectionLevel", _protectionLevel);
            if (writer.HasColumn("RelationCascade"))
                UpdateWriter(writer, "RelationCascade", _relationCascade);
        }

        /// <summary>
        /// Stores each virtual side's ID link on that attribute's own row. It needs
        /// IDForVirtualRelation to be set, which CreateNewRelationType ensures by falling back to
        /// the class's ID attribute.
        /// </summary>
        internal override void SaveAdditionalInfo(ISchemaWriteContext context)
        {
            if (_leftAttribute.IsVirtual)
            {
                context.Update(_leftAttribute, "IDForVirtualRelation",
                               _leftAttribute.IDForVirtualRelation.ID);
            }
            if (_rightAttribute.IsVirtual)
            {
                context.Update(_rightAttribute, "IDForVirtualRelation",
                               _rightAttribute.IDForVirtualRelation.ID);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Resolves the missing attributes of a loaded relation, once. For each side whose field is
        /// null and whose stored ID is not Guid.Empty, it has SchemaManager load the owning class
        /// and then looks the attribute up by ID. Left and right roles are reassigned on the first
        /// load, so both attributes must be resolvable by then.
        /// </summary>
        private void LoadRelatedClasses()
        {
            if (IsFullyLoaded)
                return;

            if (_leftAttribute == null && LeftAttributeId != Guid.Empty)
            {
                SchemaManager.LoadClassByAttributeId(LeftAttributeId);
                _leftAttribute = SchemaManager.ObjectAttributes[LeftAttributeId];
            }
            if (_rightAttribute == null && RightAttributeId != Guid.Empty)
            {
                SchemaManager.LoadClassByAttributeId(RightAttributeId);
                _rightAttribute = SchemaManager.ObjectAttributes[RightAttributeId];
            }
            SetLeftAttributeRelationRole();
            SetRightAttributeRelationRole();

            // NM attributes are looked up only when their ID is set. Relations with empty NM IDs
            // therefore keep them null and never reach the NM exceptions.
            if (_leftNMAttribute == null && LeftNmAttributeId != Guid.Empty)
            {
                SchemaManager.LoadClassByAttributeId(LeftNmAttributeId);
                _leftNMAttribute = SchemaManager.ObjectAttributes[LeftNmAttributeId];
                SetLeftNMRelationRole();
            }
            if (_rightNMAttribute == null && RightNmAttributeId != Guid.Empty)
            {
                SchemaManager.LoadClassByAttributeId(RightNmAttributeId);
                _rightNMAttribute = SchemaManager.ObjectAttributes[RightNmAttributeId];
                SetRightNMRelationRole();
            }
            // Set last, so if a lookup throws, the flag stays false and the next getter call tries
            // again.
            IsFullyLoaded = true;
        }

        #endregion

        #region Properties

        public override string InstanceClassName { get { return ClassName; } }

        /// <summary>
        /// The full constructor starts this as NoTypeRelation.
        /// </summary>
        public TypeRelation TypeRelation { get { return _typeRelation; } internal set { _typeRelation = value; } }

        public ObjectRelationType RelationClass { get { return _relationClass; } internal set { _relationClass = value; } }

        public DBRelation DBRelation { get { return _dbRelation; } internal set { _dbRelation = value; } }

        public RelationCascade RelationCascade { get { return _relationCascade; } internal set { _relationCascade = value; } }

        /// <summary>
        /// Goes through the public properties, so asking for any side triggers lazy loading. A Side
        /// value outside the four named members throws ArgumentException.
        /// </summary>
        public ObjectAttribute GetAttribute(Side side)
        {
            switch (side)
            {
                case Side.Left:
                    return LeftAttribute;
                case Side.LeftNM:
                    return LeftNMAttribute;
                case Side.Right:
                    return RightAttribute;
                case Side.RightNM:
                    return RightNMAttribute;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Explicit IRelation form; returns the same attribute typed as IAttribute.
        /// </summary>
        IAttribute IRelation.GetAttribute(Side side)
        {
            return GetAttribute(side);
        }

        
        #region internal properties

        /// <summary>
        /// The four attribute fields stay null in a loaded relation until LoadRelatedClasses fills
        /// them. The NM fields also stay null for relations built as something other than
        /// ManyToMany.
        /// </summary>
        private ObjectAttribute _leftAttribute;

        private ObjectAttribute _leftNMAttribute;

        private ObjectAttribute _rightAttribute;

        private ObjectAttribute _rightNMAttribute;

        private ObjectRelationType _relationClass;

        private RelationCascade _relationCascade;

        private DBRelation _dbRelation;

        private TypeRelation _typeRelation;

        /// <summary>
        /// Holds the default enum value unless set through ProtectionLevel. SaveSelf writes it when
        /// the column exists.
        /// </summary>
        private ProtectionLevel _protectionLevel;

        internal override string PrimaryTable { get { return DatabaseTable; } }

        internal static Guid DBRelationID = new Guid("{3ab9993b-a543-472f-998e-0915f48dd509}");
        internal static Guid RelationCascadeID = new Guid("{e223af0d-ea12-4ef1-bf22-4e66a0676eae}");

        /// <summary>
        /// Stored attribute IDs read by LoadRelatedClasses; Guid.Empty means that side has no
        /// attribute to load.
        /// </summary>
        internal Guid LeftAttributeId { get; set; }
        internal Guid RightAttributeId { get; set; }
        internal Guid LeftNmAttributeId { get; set; }
        internal Guid RightNmAttributeId { get; set; }

        internal static Guid DisplayNameID = new Guid("{c9a3a9f1-e8c3-4b6f-81b4-eb48bea4fee5}");
        internal static readonly Guid ProtectionLevelID = new Guid("{BDDC90C0-5EBB-4fae-9A06-60FCFF6AA238}");

        internal static readonly Guid DisplayNameCustomId = new Guid("{5BE7F084-4AD9-45BE-A7C8-D044D30A0798}");
        internal static readonly Guid DisplayNameDeletedId = new Guid("{FB7F46B1-6388-4EE2-A73E-95E7328DD06E}");
        internal static readonly Guid HiddenId = new Guid("{36910BF2-9280-4125-AA47-4C7CDDCDD9AE}");
        internal static readonly Guid ObsoleteId = new Guid("{AFC3C20F-A5CC-436B-8BB3-5ACF454840F2}");
        internal static readonly Guid StagingId = new Guid("{8E3A1FBA-B587-47F7-898F-F3887EEDEB6C}");

        #endregion

        /// <summary>
        /// Reading resolves lazy attributes first. The setter registers the new attribute with the
        /// classes, but it does not reassign relation roles or remove the previous attribute from
        /// the related-attribute tables.
        /// </summary>
        public ObjectAttribute LeftAttribute
        {
            get
            {
                LoadRelatedClasses();
                return _leftAttribute;
            }
            internal set
            {
                _leftAttribute = value;
                AddRelationToClasses();
            }
        }

        /// <summary>
        /// Behaves like LeftAttribute, for the right side.
        /// </summary>
        public ObjectAttribute RightAttribute
        {
            get
            {
                LoadRelatedClasses();
                return _rightAttribute;
            }
            internal set
            {
                _rightAttribute = value;
                AddRelationToClasses();
            }
        }

        /// <summary>
        /// Owning class of the left attribute; needs a resolved left attribute.
        /// </summary>
        public ObjectClass LeftClass { get { return LeftAttribute.BelongsToSchemaObjectClass; } }

        public ObjectClass RightClass { get { return RightAttribute.BelongsToSchemaObjectClass; } }

        /// <summary>
        /// Resolves lazily like LeftAttribute. The setter only stores the value, with no role
        /// assignment and no class registration.
        /// </summary>
        public ObjectAttribute LeftNMAttribute
        {
            get
            {
                LoadRelatedClasses();
                return _leftNMAttribute;
            }
            internal set { _leftNMAttribute = value; }
        }

        public ObjectAttribute RightNMAttribute
        {
            get
            {
                LoadRelatedClasses();
                return _rightNMAttribute;
            }
            internal set { _rightNMAttribute = value; }
        }

        /// <summary>
        /// The linking class of a many-to-many relation, taken from the left NM attribute; null
        /// when that attribute is null.
        /// </summary>
        public ObjectClass NMObjectClass { get { return LeftNMAttribute?.BelongsToSchemaObjectClass; } }

        /// <summary>
        /// Name of the first table of that linking class, or null when there is no left NM
        /// attribute.
        /// </summary>
        public string DBNMTableName { get { return LeftNMAttribute?.BelongsToSchemaObjectClass.FirstTable.Name; } }

        /// <summary>
        /// Stored as given; SaveSelf writes all three DB names.
        /// </summary>
        public string DBRelationName { get; internal set; }

        public string DBLeftRelationName { get; internal set; }

        public string DBRightRelationName { get; internal set; }

        public override ProtectionLevel ProtectionLevel { get { return _protectionLevel; } internal set { _protectionLevel = value; } }

        /// <summary>
        /// The explicit IRelation members forward to the public properties, so they also trigger
        /// lazy loading.
        /// </summary>
        IAttribute IRelation.LeftAttribute { get { return LeftAttribute; } }

        IAttribute IRelation.RightAttribute { get { return RightAttribute; } }

        IDataDefinition IRelation.LeftDataDefinition { get { return LeftClass; } }

        IDataDefinition IRelation.RightDataDefinition { get { return RightClass; } }
        IAttribute IRelation.LeftNMAttribute { get { return LeftNMAttribute; } }

        IAttribute IRelation.RightNMAttribute { get { return RightNMAttribute; } }

        IDataDefinition IRelation.NMDataDefinition { get { return NMObjectClass; } }

        #endregion

        /// <summary>
        /// Selects the attribute that GetAttribute returns. The constructor sets the NM members
        /// only for ManyToMany relations.
        /// </summary>
        public enum Side
        {
            /// <summary>
            /// Attribute auf der ein-Seite einer Beziehung
            /// </summary>
            Left,
            /// <summary>
            /// Attribut auf der NM-Seite
            /// </summary>
            LeftNM,
            /// <summary>
            /// Attribute auf der Rechten Seite einer Beziehung
            /// </summary>
            Right,
            /// <summary>
            /// Attribut auf der NM-Seite
            /// </summary>
            RightNM
        }
    }
}
