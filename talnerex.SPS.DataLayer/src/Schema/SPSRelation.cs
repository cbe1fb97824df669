namespace talnerex.SPS.DataLayer.Schema
{
	using System;
	using System.Diagnostics;
    using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

    #region Namespace Using Directives

    using talnerex.SPS.DataLayer.Security;
    using talnerex.SPS.DataLayer.Schema.Command;
    using talnerex.SPS.DataLayer.Schema.Internal;

    #endregion

    /// <summary>
    /// Defines a SPSRelation
    /// </summary>
    [DebuggerDisplay("Relation {_leftSPSClass.Name}.{_leftAttributeName}:{_rightSPSClass.Name}.{_rightAttributeName}, Type={_relationType}")]
    public class SPSRelation : SPSBase
    {
        #region Fields

        /// <summary>
        /// Left SPSClass.
        /// </summary>
        private SPSClass _leftSPSClass;

        /// <summary>
        /// Right SPSClass.
        /// </summary>
        private SPSClass _rightSPSClass;

        /// <summary>
        /// Attribute name for left SPSClass.
        /// </summary>
        private string _leftAttributeName;

        /// <summary>
        /// Attribute name for right SPSClass.
        /// </summary>
        private string _rightAttributeName;

        /// <summary>
        /// N:M assignment table name
        /// </summary>
        private string _nmTableName;

        /// <summary>
        /// Default parent ID.
        /// </summary>
        private Guid _defaultParentID;

        /// <summary>
        /// Wether to use existing (parent) attribute
        /// </summary>
        private bool _useExistingRightAttribute;
        #endregion

        #region Init Methods

        /// <summary>
        ///   Constructor to create a new SPSRelation.
        /// </summary>
        /// <param name = "id">The new ID of the SPSRelation.</param>
        /// <param name = "name">Name for the relation</param>
        /// <param name = "leftAttributeName">Parameter "leftAttributeName" can't be null.</param>
        /// <param name = "leftSPSClass">Parameter "leftSPSClass" can't be null.</param>
        /// <param name = "rightAttributeName">Parameter "rightAttributeName" can't be null.</param>
        /// <param name = "rightSPSClass">Parameter "rightSPSClass" can't be null.</param>
        /// <param name = "relationType">The relation type of the relation.</param>
        public SPSRelation(Guid id, string name, string leftAttributeName, SPSClass leftSPSClass, string rightAttributeName, 
            SPSClass rightSPSClass, ObjectRelationType relationType)
            : this(id, name, leftAttributeName, leftSPSClass, rightAttributeName, rightSPSClass, relationType, talnerex.SPS.DataLayer.Schema.InternalType.NotInternal)
        { }

        /// <summary>
        /// Relations start as Custom; Initialize replaces this with the level stored in the schema.
        /// </summary>
        private ProtectionLevel _protectionLevel = ProtectionLevel.Custom;
        /// <summary>
        /// A placeholder without a manager until Initialize or ReInit creates one with the schema
        /// manager.
        /// </summary>
        private RelationProtectionManager _protectionManager = new RelationProtectionManager(null);

        /// <summary>
        /// Internal SPSRelation constructor
        /// </summary>
        /// <param name="id">Relation ID</param>
        /// <param name="name">Name</param>
        /// <param name="leftAttributeName">Left attribute name</param>
        /// <param name="leftSPSClass">Left class</param>
        /// <param name="rightAttributeName">Right attribute name</param>
        /// <param name="rightSPSClass">Right class</param>
        /// <param name="relationType">Relation type</param>
        /// <param name="isInternalType">Internal type</param>
        internal SPSRelation(Guid id, string name, string leftAttributeName, SPSClass leftSPSClass, string rightAttributeName, 
            SPSClass rightSPSClass, ObjectRelationType relationType, InternalType isInternalType)
            : base(id, name, isInternalType)
        {
            if (leftAttributeName == null)
            {
                throw new ArgumentNullException("leftAttributeName");
            }

            if (leftSPSClass == null)
            {
                throw new ArgumentNullException("leftSPSClass");
            }

            if (rightAttributeName == null)
            {
                throw new ArgumentNullException("rightAttributeName");
            }

            if (rightSPSClass == null)
            {
                throw new ArgumentNullException("rightSPSClass");
            }

            // The two attribute names are compared case-insensitively, so "Parent" and "PARENT"
            // are rejected as the same name.
            if (leftAttributeName.ToUpper() == rightAttributeName.ToUpper())
            {
                throw new SPSSchemaBuilderException(typeof(SPSRelation), "LeftRightAttributeDifferent");
            }

            // Only user-defined relations have their attribute names validated.
            if (isInternalType == InternalType.NotInternal)
            {
                if (!SchemaBuilder.IsValidName(leftAttributeName))
                {
                    throw new SPSSchemaBuilderException(typeof(SPSRelation), "InvalidNameForAttribute", leftAttributeName);
                }
            }

            this._leftAttributeName = leftAttributeName;
            this._leftSPSClass = leftSPSClass;
            
            if (isInternalType == InternalType.NotInternal)
            {
                if (!SchemaBuilder.IsValidName(rightAttributeName))
                {
                    throw new SPSSchemaBuilderException(typeof(SPSRelation), "InvalidNameForAttribute", rightAttributeName);
                }
            }

            this._rightAttributeName = rightAttributeName;
            this._rightSPSClass = rightSPSClass;

            this._relationType = relationType;
            // A new relation defaults to AddRelation with no cascade and no type relation.
            this._dbRelation = DBRelation.AddRelation;
            this._relationCascade = RelationCascade.NoCascade;

            this._defaultParentID = Guid.Empty;
            this._useExistingRightAttribute = false;
            _typeRelation = TypeRelation.NoTypeRelation;

            this._protectionLevel = ProtectionLevel.Custom;
        }

        /// <summary>
        /// Used for creating a sps relation from already existing Database relation
        /// </summary>
        public SPSRelation(Internal.ObjectRelation schemaObjectRelation, SchemaBuilder builder)
            : base(schemaObjectRelation, builder, SPSDataEngine.Instance().BaseSchemaManager)
        {
            // Only user-defined relations can be created from an existing relation with this
            // constructor.
            if (schemaObjectRelation.IsSchemaObject != InternalType.NotInternal)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "CannotInitSPSRelationFromInternalObjectRelation");
            }
            // The internal object is detached after the base constructor runs, so this instance
            // behaves as not in the schema: SetFlag and SetProperty do nothing, and renaming only
            // changes the name.
            InternalObject = null;
            _objectTreeStructure = null;
        }

        /// <summary>
        /// Used by builder to build sps relation from already existing one
        /// </summary>
        internal SPSRelation(Internal.ObjectRelation schemaObjectRelation, SchemaBuilder builder, SchemaManager manager)
            : base(schemaObjectRelation, builder, manager)
        {
        }

        /// <summary>
        /// Relies on the builder already holding both end classes; a class that is not found leaves
        /// that side null.
        /// </summary>
        internal override void Initialize()
        {
            // Take data from the internal schema relation
            this._leftAttributeName = SchemaObjectRelation.LeftAttribute.Name;
            this._leftSPSClass = this.Builder.Classes[SchemaObjectRelation.LeftAttribute.BelongsToSchemaObjectClass.ID];
            this._rightAttributeName = SchemaObjectRelation.RightAttribute.Name;
            this._rightSPSClass = this.Builder.Classes[SchemaObjectRelation.RightAttribute.BelongsToSchemaObjectClass.ID];
            this._relationType = SchemaObjectRelation.RelationClass;
            this._dbRelation = SchemaObjectRelation.DBRelation;
            this._relationCascade = SchemaObjectRelation.RelationCascade;
            this._typeRelation = SchemaObjectRelation.TypeRelation;

            // The right attribute's Guid default takes precedence; otherwise the left one is used,
            // and otherwise the default parent is Guid.Empty.
            if ((SchemaObjectRelation.RightAttribute.AttributeValueType == AttributeType.GuidType) &&
                (SchemaObjectRelation.RightAttribute.DefaultValue != null) &&
                (SchemaObjectRelation.RightAttribute.DefaultValue is Guid))
            {
                this._defaultParentID = (Guid)SchemaObjectRelation.RightAttribute.DefaultValue;
            }
            else if ((SchemaObjectRelation.LeftAttribute.AttributeValueType == AttributeType.GuidType) &&
                (SchemaObjectRelation.LeftAttribute.DefaultValue != null) &&
                (SchemaObjectRelation.LeftAttribute.DefaultValue is Guid))
            {
                this._defaultParentID = (Guid)SchemaObjectRelation.LeftAttribute.DefaultValue;
            }
            else
            {
                this._defaultParentID = Guid.Empty;
            }

            if (_relationType == ObjectRelationType.ManyToMany)
            {
                // For N:M relations the assignment table is the first table of the class that owns
                // the left N:M attribute.
                this._nmTableName = SchemaObjectRelation.LeftNMAttribute.BelongsToSchemaObjectClass.FirstTable.Name;
            }

            _protectionLevel = SchemaObjectRelation.ProtectionLevel;
            _protectionManager = new RelationProtectionManager(this.Manager);
            _objectTreeStructure = null;

            // Only 0..1:N relations can carry a tree structure, matched by the relation's parent
            // attribute.
            if (_relationType == ObjectRelationType.ZeroOrOneToMany) 
            {
                // look for structure
                ObjectAttribute atr = SchemaObjectRelation.LeftAttribute;
                // If the left attribute is virtual, the stored parent attribute is on the right
                // side.
                if (atr.IsVirtual)
                {
                    atr = SchemaObjectRelation.RightAttribute;
                }
                foreach (ObjectTreeStructure tree in SchemaObjectRelation.SchemaManager.ObjectTreeStructures)
                {
                    if (tree.ParentObjectAttribute == atr)
                    {
                        _objectTreeStructure = tree;
                        break;
                    }
                }
            }
        }

        internal override void ReInit()
        {
            // Rebuilds the protection manager so it uses the current manager.
            _protectionManager = new RelationProtectionManager(Manager);
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Get the SchemaObjectRelation.
        /// </summary>
        public ObjectRelation SchemaObjectRelation
        {
            get
            {
                return (ObjectRelation)this.InternalObject;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        ///   Flags the SPSRelation with a SchemaObjectFlag
        /// </summary>
        /// <param name = "flag">Schema Object Flag</param>
        internal void SetFlag(SchemaObjectFlag flag)
        {
            // Flags can only be set on relations that already exist in the schema.
            if (this.SchemaObjectRelation == null)
            {
                return;
            }

            this.Builder.ExecuteCommand(new RelationSetFlag(this.Manager, this.Builder, this, flag));
            return;
        }
        #endregion

        #region  Internal Properties

        /// <summary>
        /// wether to use the existing rightAttribute
        /// </summary>
        internal bool UseExistingRightAttribute
        {
            get
            {
                return this._useExistingRightAttribute;
            }
            set
            {
                this._useExistingRightAttribute = value;
            }
        }

        /// <summary>
        /// Name of assignment table for N:M relation (for browsing)
        /// </summary>
        internal string NMTableName
        {
            get
            {
                return this._nmTableName;
            }
            set
            {
                this._nmTableName = value;
            }
        }

        private TypeRelation _typeRelation;

        /// <summary>
        /// the type of the relation, e.g. defined object structure
        /// </summary>
        internal TypeRelation TypeRelation
        {
            get
            {
                return _typeRelation;
            }
            set
            {
                _typeRelation = value;
            }
        }

        internal ProtectionLevel InternalProtectionLevel
        {
            set
            {
                _protectionLevel = value;
            }
        }
        #endregion

        #region Public properties

        /// <summary>
        ///   stores the protection level
        /// </summary>
        public ProtectionLevel ProtectionLevel
        {
            get
            {
                return _protectionLevel;
            }
            set
            {
                if (_protectionLevel != value)
                {
                    // Changing the level is refused while the data engine is protected; an
                    // unchanged value is accepted without a check.
                    if (SPSDataEngine.Instance().IsProtected)
                        throw new SPSSchemaBuilderException(typeof(SPSRelation), "ProtectionLevelChangeNotAllowed"); // must be allowed for setup when no data exists
                    _protectionLevel = value;
                    // Writes the change through the builder only if the relation is already in the
                    // schema.
                    SetProperty();
                }
            }
        }

        /// <summary>
        /// Gets or sets the default parent ID.
        /// </summary>
        public Guid DefaultParentID
        {
            get
            {
                return this._defaultParentID;
            }
            set
            {
                this._defaultParentID = value;
            }
        }

        /// <summary>
        /// Renames the SPSRelation.
        ///
        /// CAUTION:
        ///  Please make sure you know what you are doing,
        ///  because a wrong SPSRelation name can destroy you solution.
        ///
        ///  A SPSRelation that is not yet defined in the database is simply renamed.
        /// </summary>
        /// <param name="newName">The new name for the SPSRelation.</param>
        public void RenameSPSRelation(string newName)
        {
            if (newName == null)
            {
                throw new ArgumentNullException("newName");
            }

            // if you rename a spsrelation before the schema is set then this will simply be changed and no commands are executed
            if (this.SchemaObjectRelation == null)
            {
                // A relation that is not yet in the schema is renamed without protection checks or
                // commands.
                this.Name = newName;
                return;
            }

            // if you want to rename an internal relation
            if (this.IsInternalType != InternalType.NotInternal)
            {
                throw new SPSSchemaBuilderException(typeof(SPSRelation), "RenameInternalRelation");
            }

            // The protection check comes first, so the name is left unchanged when renaming is
            // refused.
            _protectionManager.CheckRelationRenameAllowed(ID);
            this.Name = newName;
            SetProperty();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Changes the Properties of the SPSRelation
        /// </summary>
        private void SetProperty()
        {
            if (this.SchemaObjectRelation == null)
            {
                return;
            }

            this.Builder.ExecuteCommand(new RelationPropertyChanger(this.Manager, this.Builder, this));
        }
        #endregion

        #region internal properties
        /// <summary>
        /// Gets the left attribute name.
        /// </summary>
        public string LeftAttributeName
        {
            get
            {
                
                return this._leftAttributeName;
            }
        }

        public SPSAttribute LeftAttribute
        {
            get
            {
                // The attribute is looked up by name on every access, so it follows renames on the
                // class.
                return LeftSPSClass.AttributeCollection.FromName(LeftAttributeName);
            }
        }

        /// <summary>
        /// Gets the left SPSClass.
        /// </summary>
        public SPSClass LeftSPSClass
        {
            get
            {
                
                return this._leftSPSClass;
            }
        }

        /// <summary>
        /// Sets the left SPSClass.
        /// </summary>
        internal SPSClass InternalLeftSPSClass
        {
            set
            {
                this._leftSPSClass = value;
            }
        }

        /// <summary>
        /// Gets the right attribute name.
        /// </summary>
        public string RightAttributeName
        {
            get
            {
                
                return this._rightAttributeName;
            }
        }

        public SPSAttribute RightAttribute
        {
            get
            {
                return RightSPSClass.AttributeCollection.FromName(RightAttributeName);
            }
        }

        /// <summary>
        /// Gets the right SPSClass.
        /// </summary>
        public SPSClass RightSPSClass
        {
            get
            {
                
                return this._rightSPSClass;
            }
        }

        internal SPSClass InternalRightSPSClass
        {
            set
            {
                this._rightSPSClass = value;
            }
        }

        /// <summary>
        /// Gets the relation type.
        /// </summary>
        public ObjectRelationType RelationClass
        {
            get
            {
                
                return this._relationType;
            }
        }

        /// <summary>
        /// Store relation class.
        /// </summary>
        private ObjectRelationType _relationType;

        /// <summary>
        /// Gets the DBRelation type.
        /// </summary>
        public DBRelation DBRelation
        {
            get
            {
                
                return this._dbRelation;
            }
        }

        /// <summary>
        /// Store dbrelation.
        /// </summary>
        private DBRelation _dbRelation;

        /// <summary>
        /// Gets or sets the relation cascade.
        /// </summary>
        /// <value>The relation cascade.</value>
        public RelationCascade RelationCascade
        {
            get
            {
                
                return this._relationCascade;
            }

            set
            {
                
                if (this._relationCascade == value)
                {
                    return;
                }

                // Before the relation is in the schema, the cascade is simply stored; after that,
                // internal relations refuse the change and user relations issue a command.
                if (this.SchemaObjectRelation == null)
                {
                    this._relationCascade = value;
                }
                else
                {
                    if (this.IsInternalType != InternalType.NotInternal)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSRelation), "UpdateInternalRelation");
                    }

                    this._relationCascade = value;
                    SetProperty();
                }
            }
        }

        /// <summary>
        /// Store  relation cascade.
        /// </summary>
        private RelationCascade _relationCascade;
        
        /// <summary>
        /// Sets the relation cascade.
        /// </summary>
        internal RelationCascade InternalRelationCascade
        {
            set
            {
                this._relationCascade = value;
            }
        }
        
        /// <summary>
        /// Sets the dbrelation.
        /// </summary>
        internal DBRelation InternalDBRelation
        {
            set
            {
                this._dbRelation = value;
            }
        }
        #region tree structure

        /// <summary>
        /// Create tree structure definition for this relation
        /// </summary>
        public void CreateTreeStructure(Guid typeID)
        {
            this.CreateTreeStructure(typeID, null, null);
        }

        /// <summary>
        /// Create tree structure definition for this relation with expressions for nodes
        /// </summary>
        public void CreateTreeStructure(Guid typeID, string rootExpression, string lostAndFoundExpression)
        {
            if (_objectTreeStructure != null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSRelation), "TreeStructureAlreadyDefined");
            }

            // A tree needs the schema relation to build its structure object.
            if (this.SchemaObjectRelation == null) // relation is not in the schema
            {
                throw new SPSSchemaBuilderException(typeof(SPSRelation), "RelationInSchemaForTree");
            }

            // The protection check runs before anything is built, so a refused check leaves no
            // structure behind.
            _protectionManager.CheckRelationStructureCreateAllowed(typeID, ID);
            try
            {
                _objectTreeStructure = ObjectTreeStructure.GetNewStructure(typeID, this.SchemaObjectRelation, rootExpression, lostAndFoundExpression);
                this.Builder.ExecuteCommand(new TreeStructureAddCommand(this.Manager, this.Builder, this._objectTreeStructure));
            }
            catch
            {
                // Clears the field on failure so DefinesTreeStructure does not report a structure
                // that was never added.
                _objectTreeStructure = null;
                throw;
            }
        }

        /// <summary>
        /// Removes the defined structure
        /// </summary>
        public void RemoveStructure()
        {
            if (_objectTreeStructure == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSRelation), "NoTreeStructureDefined");
            }
            _protectionManager.CheckRelationStructureRemoveAllowed(_objectTreeStructure.ID);

            this.Builder.ExecuteCommand(new TreeStructureRemoveCommand(this.Manager, this.Builder, this._objectTreeStructure));
            // The field is cleared right after the command is issued, so DefinesTreeStructure
            // returns false from then on.
            _objectTreeStructure = null; // Parent gets removed when the builder adds or commits
        }

        public bool DefinesTreeStructure
        {
            get 
            {
                return _objectTreeStructure != null;
            }
        }

        /// <summary>
        /// Gives back typeId of the type restricted tree structure
        /// </summary>
        public Guid TreeStructureTypeId
        {
            get
            {
                // Throws rather than returning Guid.Empty when no tree is defined; check
                // DefinesTreeStructure first.
                if (_objectTreeStructure == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSRelation), "NoTreeStructureDefined");
                }
                return _objectTreeStructure.ForObjectType.ID;
            }
        }

        /// <summary>
        /// Allows access to tree structure schema object
        /// </summary>
        internal ObjectTreeStructure ObjectTreeStructure
        {
            get
            {
                return _objectTreeStructure;
            }
        }

        /// <summary>
        /// Store the objectTreeStructure.
        /// </summary>
        private ObjectTreeStructure _objectTreeStructure;
        #endregion

        #endregion
    }
}
