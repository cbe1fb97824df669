using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using talnerex.SPS.DataLayer.Schema.Command;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Schema
{
    /// <summary>
    /// Class representing an SPS object types.
    /// </summary>
    /// <remarks>
    /// Some of the attributes of an 'SPSType' are cached when changed through the corresponding
    /// member function of 'SPSType'. This means that client applications can read and evaluate these
    /// attributes without refreshng the data for these instances.
    /// </remarks>
    [DebuggerDisplay("Name={Name}")]
    public class SPSType : SPSGroupMember
    {
        #region private members

        SPSAttribute _autoNumberAttribute;
        string _autoNumberPrefix;
        int _autoNumberDigits;

        Dictionary<Guid, OnDemandLoad> _onDemandLoadForClassId;

        ProtectionLevel _protectionLevel;

        private TypeProtectionManager _protectionManager;

        Dictionary<Guid, ProtectionLevel> _protectionLevelForClassId;
        /// <summary>
        /// Indexed by the Mandatory, MandatoryMulti, Optional and OptionalMulti constants below;
        /// GetCardinalityForCollection maps each slot to a cardinality by reference, so the slots
        /// must never be swapped or replaced after Init.
        /// </summary>
        private readonly SPSClassCollection[] _classCollections = new SPSClassCollection[4];
        

        /// <summary>
        /// Slot indexes into _classCollections. The loops in Init and ReInit run 0 to 3, so adding
        /// a slot means raising those bounds too.
        /// </summary>
        const int Mandatory = 0;
        const int MandatoryMulti = 1;
        const int Optional = 2;
        const int OptionalMulti = 3;

        #endregion

        #region --- construction/initialization -------------------------------------------------
        /// <summary>
        /// Constructor of 'SPSType'
        /// </summary>
        /// <param name="id">Identifier that is assigned to the Type</param>
        /// <param name="name">Name of the Type</param>
        public SPSType(Guid id, string name)
            : this(id, name, InternalType.NotInternal)
        {
        }

        /// <summary>
        /// Builds a type around a simple custom type class. The class must be of kind
        /// SimpleCustomTypeClass and must already have a schema object, otherwise the constructor
        /// throws.
        /// </summary>
        public SPSType(Guid id, string name, SPSClass simpleTypeBaseClass) : this(id, name, InternalType.NotInternal)
        {
            if (simpleTypeBaseClass.ClassType != ObjectClassType.SimpleCustomTypeClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "NotSimpleTypeClass", simpleTypeBaseClass.ID);
            }
            if (simpleTypeBaseClass.SchemaObjectClass == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "SimpleTypeClassMustBeCreated", simpleTypeBaseClass.ID);
            }
            SimpleTypeBaseClass = simpleTypeBaseClass;
        }
        /// <summary>
        /// Constructs an instance with the values represented by the underlying data row.
        /// </summary>
        /// <param name="objectType">Underlying representative.</param>
        /// <param name="builder">SchemaBuilder to that this instance relates to.</param>
        public SPSType(ObjectType objectType, SchemaBuilder builder)
            : base(objectType, builder, null)
        {
            _protectionLevel = ProtectionLevel.Custom;
            Init();
            // InternalObject is cleared after Init has already read the loaded data. From here on
            // SchemaObjectType is null, so SetProperty and SetFlag return early and record no
            // command.
            InternalObject = null;
        }

        /// <summary>
        /// Constructs an instance for a given identifier and name. Used by the internal schema to build all essential SPSTypes in code.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="internalType"></param>
        internal SPSType(Guid id, string name, InternalType internalType)
            : base(id, name, internalType)
        {
            _protectionLevel = ProtectionLevel.Custom;
            // This is replaced by Init with a manager built from Manager, so it is never the one
            // that stays in use.
            _protectionManager = new TypeProtectionManager(null);
            Init();
        }

        /// <summary>
        /// Constructs an instance with the values represented by the underlying data row.
        /// </summary>
        /// <param name="objectType">Underlying representative.</param>
        /// <param name="builder">SchemaBuilder to that this instance relates to.</param>
        /// <param name="manager">SchemaManager of the object</param>
        internal SPSType(ObjectType objectType, SchemaBuilder builder, SchemaManager manager)
            : base(objectType, builder, manager)
        {
            _protectionLevel = ProtectionLevel.Custom;
            Init();
        }

        /// <summary>
        /// Copies only classes the builder already knows, and skips duplicates. IsInitialize stays
        /// true during the fill, so AddOnlyToCollection runs while the collection is marked as
        /// being filled from stored data.
        /// </summary>
        private void FillClassCollection(SPSClassCollection classCollection, System.Collections.IEnumerable objectClassTable)
        {
            classCollection.IsInitialize = true;

            foreach (Internal.ObjectClass relatedClass in objectClassTable)
            {
                if (Builder.Classes.Contains(relatedClass.ID))
                {
                    SPSClass c = Builder.Classes[relatedClass.ID];
                    if (!classCollection.Contains(c.ID))
                        classCollection.AddOnlyToCollection(c);

                }
            }
            classCollection.IsInitialize = false;
        }

        private void Init()
        {
            _onDemandLoadForClassId = new Dictionary<Guid, OnDemandLoad>();
            // Per-class settings are read only from a fully loaded type. A partially loaded type
            // starts with empty maps, so the getters return their defaults, Disabled and NotSet.
            if (SchemaObjectType != null && SchemaObjectType.IsFullyLoaded)
            {
                foreach (ObjectTypeToClass table in SchemaObjectType.ObjectTypeToClass)
                {
                    if (table.RelatedClass != null)
                        _onDemandLoadForClassId.Add(table.RelatedClass.ID, table.OnDemandLoad);
                }
            }

            // Created after the base constructor has run, so it picks up the Manager the base
            // constructor set.
            _protectionManager = new TypeProtectionManager(Manager);

            _classCollections[Mandatory] = new SPSClassCollection(Manager, Builder, false);
            _classCollections[MandatoryMulti] = new SPSClassCollection(Manager, Builder, false);
            _classCollections[Optional] = new SPSClassCollection(Manager, Builder, false);
            _classCollections[OptionalMulti] = new SPSClassCollection(Manager, Builder, false);


            _protectionLevelForClassId = new Dictionary<Guid, ProtectionLevel>();
            if (SchemaObjectType != null && SchemaObjectType.IsFullyLoaded)
            {
                FillClassCollection(_classCollections[Mandatory], SchemaObjectType.SingleMandatoryClasses);
                FillClassCollection(_classCollections[MandatoryMulti], SchemaObjectType.MultiMandatoryClasses);
                FillClassCollection(_classCollections[Optional], SchemaObjectType.SingleOptionalClasses);
                FillClassCollection(_classCollections[OptionalMulti], SchemaObjectType.MultiOptionalClasses);

                if (SchemaObjectType.AutoNumberAttribute != null)
                {
                    // The Classes indexer is followed by a null check. If the indexer throws for
                    // an unknown ID instead of returning null, Init fails here.
                    SPSClass objectClass = Builder.Classes[SchemaObjectType.AutoNumberAttribute.BelongsToSchemaObjectClass.ID];
                    if (objectClass != null)
                    {
                        _autoNumberAttribute = objectClass.AttributeCollection[SchemaObjectType.AutoNumberAttribute.ID];
                        _autoNumberDigits = SchemaObjectType.AutoNumberDigits;
                        _autoNumberPrefix = SchemaObjectType.AutoNumberPrefix;
                    }
                }
                _protectionLevel = SchemaObjectType.ProtectionLevel;
                foreach (ObjectTypeToClass table in SchemaObjectType.ObjectTypeToClass)
                {
                    if (table.RelatedClass != null)
                        _protectionLevelForClassId.Add(table.RelatedClass.ID, table.ProtectionLevel);
                }
                HasArchiveSchema = SchemaObjectType.HasArchiveSchema;
                if (SchemaObjectType.IsSimpleCi)
                {
                    SimpleTypeBaseClass = Builder.Classes[SchemaObjectType.SchemaObjectClass.ID];
                }

            }
            // Handlers are attached only after the collections are filled. The AddOnlyToCollection
            // calls above therefore run no insert checks and record no ClassToTypeAdd command.
            for (int i = 0; i < 4; i++)
            {
                _classCollections[i].InsertLayer += OnAddClass;
                _classCollections[i].InsertChecks += OnCheckInsert;
                _classCollections[i].DeleteChecks += OnCheckRemove;
                _classCollections[i].DeleteLayer += ClassRemove;
            }
          
        }
        /// <summary>
        /// Rebinds the existing collections, with their handlers and contents, to the current
        /// Builder and Manager instead of rebuilding them. The protection manager is recreated
        /// because it keeps its own Manager.
        /// </summary>
        internal override void ReInit()
        {
            for (int i = 0; i < 4; i++)
            {
                _classCollections[i].Builder = Builder;
                _classCollections[i].Manager = Manager;
            }
            _protectionManager = new TypeProtectionManager(Manager);
            base.ReInit();
        }
        #endregion

        #region --- object definition -----------------------------------------------------------

        /// <summary>
        /// Returns the allowed length for the name of a type.
        /// </summary>
        public override int AllowedNameLength
        {
            get { return ObjectType.AllowedTypeNameLength; }
        }


        /// <summary>
        /// Gets or sets the protection level of the SPSType.
        /// </summary>
        public ProtectionLevel ProtectionLevel
        {
            get { return _protectionLevel; }
            set
            {
                if (_protectionLevel == value)
                    return;

                // While the data engine is protected the level cannot change. Setting the current
                // value again still returns early, before this check.
                if (SPSDataEngine.Instance().IsProtected)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSType), "ProtectionLevelChangeNotAllowed");
                }

                _protectionLevel = value;
                SetProperty();
            }
        }

        internal Dictionary<Guid, ProtectionLevel> ProtectionLevelForClassId
        {
            get { return _protectionLevelForClassId; }
        }

        /// <summary>
        /// Sets the field without the protection check and without recording a command, unlike the
        /// public ProtectionLevel setter.
        /// </summary>
        internal ProtectionLevel InternalProtectionLevel
        {
            set { _protectionLevel = value; }

        }

        /// <summary>
        /// Gets the member type of the SPSType.
        /// </summary>
        /// <value>The SPSGroupMemberType enum value.</value>
        public override SPSGroupMemberType GroupMemberType
        {
            get { return SPSGroupMemberType.Type; }
        }

        /// <summary>
        /// Gets or sets an SPS Object Type with the values represented by the underlying data row of string[].
        /// </summary>
        public ObjectType SchemaObjectType
        {
            get { return (ObjectType)InternalObject; }
            internal set { InternalObject = value; }
        }

        internal Dictionary<Guid, OnDemandLoad> OnDemandLoadForClassId
        {
            get
            {
                return _onDemandLoadForClassId;
            }
        }

        /// <summary>
        /// Updates the prefix and the number of digits of the Autonumbering
        /// </summary>
        /// <param name="digits">The number of digits which have to be added. This value must change the autonumbering attribute's length.</param>
        /// <param name="prefix"></param>
        public void UpdateAutoNumberAttribute(Int32 digits, string prefix)
        {

            if (_autoNumberAttribute == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberNotDefinedForType", Name);
            }

            // The required length is at least 4 digits plus the prefix length. For example digits
            // 6 and prefix "INV-" need 10 characters, while digits 2 and no prefix still need 4.
            int maxNumberLength = 4;
            if (digits > 4)
            {
                maxNumberLength = digits;
            }

            if (prefix != null)
            {
                maxNumberLength += prefix.Length;
            }

            // Checks the current autonumber attribute. Only SetAutoNumberAttribute can choose a
            // different attribute.
            if (_autoNumberAttribute.AttributeLength < maxNumberLength)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeStringToShort");
            }

            Builder.ExecuteCommand(new TypeAutoNumberingChanger(Manager, Builder, this, digits, prefix));

        }

        /// <summary>
        /// Sets the autonumbering attributes and the prefix and the number of digits of the AutoNumbering
        /// </summary>
        /// <param name="autoNumberAttribute">The attribute which is to be used for autonumbering purposes..</param>
        /// <param name="digits">The number of digits which have to be added. Please note that this value must fit to the autonumbering attribute's length.</param>
        /// <param name="prefix"></param>
        public void SetAutoNumberAttribute(SPSAttribute autoNumberAttribute, Int32 digits, string prefix)
        {

            if (autoNumberAttribute == null)
            {
                throw new ArgumentNullException("autoNumberAttribute", ResourceHelper.GetString(typeof(SPSType), "AutoNumberAttributeNull"));
            }

            if (autoNumberAttribute.AttributeValueType != AttributeType.StringType)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeNotString");
            }

            // Same length rule as UpdateAutoNumberAttribute: max(digits, 4) plus prefix length,
            // where a null prefix counts as 0.
            int maxAutonumberLength = 4;
            if (digits > 4)
            {
                maxAutonumberLength = digits;
            }

            if (prefix != null)
            {
                maxAutonumberLength += prefix.Length;
            }

            if (autoNumberAttribute.AttributeLength < maxAutonumberLength)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeStringToShort");
            }

            if (autoNumberAttribute.SchemaObjectAttribute == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeNotInSchema");
            }

            // Only an attribute of a class in the single mandatory collection qualifies, so every
            // object of the type is sure to have the value.
            if (!_classCollections[Mandatory].ContainsKey(autoNumberAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeNotFromManadatorySingleClass");
            }

            if (autoNumberAttribute.SchemaObjectAttribute.BelongsToSchemaObjectClass.ClassType != ObjectClassType.CustomClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AutoNumberAttributeNoCustomClass");
            }

            Builder.ExecuteCommand(new TypeAutoNumberingAdder(Manager, Builder, this,
                autoNumberAttribute, digits, prefix));
        }


        /// <summary>
        /// Disables autonumbering for this type.
        /// </summary>
        public void DisableAutoNumbering()
        {
            // Calling this when no autonumbering is set does nothing.
            if (_autoNumberAttribute != null)
            {
                Builder.ExecuteCommand(new TypeAutoNumberingRemover(Manager, Builder, this));
            }
        }

        public void EnableArchiveSchema()
        {

            if (SchemaObjectType == null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "EnableArchiveSchemaNotPersisted");
            }

            // Enabling is one-way here and repeat calls return early. The check reads the stored
            // object, not the cached HasArchiveSchema property.
            if (SchemaObjectType.HasArchiveSchema)
                return;

            _protectionManager.CheckTypeEnableArchiveSchema(ID);
            HasArchiveSchema = true;
            SetProperty();
        }

        /// <summary>
        /// Tries to rename a SPS Type.
        /// </summary>
        /// <param name="newName">New name of the type.</param>
        public void RenameSPSType(string newName)
        {
            if (newName == null)
                throw new ArgumentNullException("newName");

            if (!SchemaBuilder.IsValidName(newName))
            {
                throw new SPSSchemaBuilderException(typeof(SPSBase), "InvalidSchemaEntityName", newName);
            }
            CheckNameLength(newName);


            // Compared without regard to case, so a rename that only changes letter case returns
            // here and is ignored.
            if (String.Compare(Name, newName, true) == 0)
                return;

            if (SchemaObjectType == null)
            {
                // type from code
                Name = newName;
            }
            else
            {
                // Types built on the basic schema type class keep their names.
                if (SchemaObjectType.SchemaObjectClass.ClassType == ObjectClassType.BasicSchemaTypeClass)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSType), "RenameInternalType");
                }

                _protectionManager.CheckTypeRenameAllowed(ID);
                Name = newName;
                SetProperty();
            }

        }

        private void SetProperty()
        {
            // Types that exist only in code keep their changes in memory; nothing is recorded.
            if (SchemaObjectType == null)
                // type is created only in code
                return;

            Builder.ExecuteCommand(new TypePropertyChanger(Manager, Builder, this));
        }
        #endregion

        #region --- properties ------------------------------------------------------------------

        /// <summary>
        /// Returns the custom class that is the base class in a custom type.
        /// </summary>
        public SPSClass SimpleTypeBaseClass { get; private set; }

        /// <summary>
        /// Gets or sets the digits used for the autonumbering.
        /// </summary>
        public int AutoNumberDigits
        {
            get { return _autoNumberDigits; }
            internal set { _autoNumberDigits = value; }
        }

        /// <summary>
        /// Gets or sets the attribute used for the autonumbering.
        /// </summary>
        public SPSAttribute AutoNumberAttribute
        {
            get { return _autoNumberAttribute; }
            internal set { _autoNumberAttribute = value; }
        }

        /// <summary>
        /// Gets or sets the prefix for the autonumbering.
        /// </summary>
        public string AutoNumberPrefix
        {
            get { return _autoNumberPrefix; }
            internal set { _autoNumberPrefix = value; }
        }

        /// <summary>
        /// Returns the manadatory class collection for this type.
        /// </summary>
        public SPSClassCollection ClassesManadatory
        {
            get { return _classCollections[Mandatory]; }
        }

        /// <summary>
        /// Returns the manadatory multi class collection for this type.
        /// </summary>
        public SPSClassCollection ClassesManadatoryMulti
        {
            get { return _classCollections[MandatoryMulti]; }
        }

        /// <summary>
        /// Returns the optional class collection for this type.
        /// </summary>
        public SPSClassCollection ClassesOptional
        {
            get { return _classCollections[Optional]; }
        }

        /// <summary>
        /// Returns the optional multi class collection for this type.
        /// </summary>
        public SPSClassCollection ClassesOptionalMulti
        {
            get { return _classCollections[OptionalMulti]; }
        }

        /// <summary>
        /// Gets the protection level for a specified class on this type. Class has to be a member
        /// of the specified type.
        /// </summary>
        /// <param name="forClass">The class argument that identifies the member.</param>
        /// <returns></returns>
        public ProtectionLevel GetProtectionLevelForClass(SPSClass forClass)
        {
            // A class with no entry reports NotSet, including classes that are not members of the
            // type.
            if (_protectionLevelForClassId.ContainsKey(forClass.ID))
            {
                return _protectionLevelForClassId[forClass.ID];
            }
            return ProtectionLevel.NotSet;
        }

        /// <summary>
        /// Set the protection level for a specified class in this type. Class have to be a member
        /// of the specified type.
        /// </summary>
        /// <param name="forClass">The class updated with the new classification.</param>
        /// <param name="protectionLevel">The specified protection level.</param>
        public void SetProtectionLevelForClass(SPSClass forClass, ProtectionLevel protectionLevel)
        {
            if (_protectionLevelForClassId.ContainsKey(forClass.ID) && _protectionLevelForClassId[forClass.ID] == protectionLevel)
                return;

            #region Do not change a class protection level if the type is protected with ProtectionLevel.Custom

            // On a Custom type, requests for Custom or NotSet return silently, without checking
            // engine protection and without storing anything.
            if (_protectionLevel == ProtectionLevel.Custom 
                && (protectionLevel == ProtectionLevel.Custom || protectionLevel == ProtectionLevel.NotSet))
            {
                return;
            }

            #endregion

            if (SPSDataEngine.Instance().IsProtected)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "ProtectionLevelChangeClassInTypeNotAllowed");
            }

            if (_protectionLevelForClassId.ContainsKey(forClass.ID))
            {
                _protectionLevelForClassId[forClass.ID] = protectionLevel;
            }
            else
            {
                _protectionLevelForClassId.Add(forClass.ID, protectionLevel);
            }
            SetProperty();

        }

        /// <summary>
        /// Returns an indexer of all localized display names.
        /// </summary>
        public DisplayNameLanguageIndexer DisplayNameLCID
        {
            get { return DisplayNameIndexer; }
        }

        /// <summary>
        /// Gets or sets the display name for that language, that is set as the
        /// current thread language for the current app domain.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return InternalDisplayName;
            }
            set
            {
                InternalDisplayName = value;
            }
        }


        /// <summary>
        /// Indicates if this type has a sister archive schema table.
        /// </summary>
        public bool HasArchiveSchema { get; internal set; }

        public SPSCultureInfoCollection SPSCultureInfo
        {
            get { return CultureInfo; }
        }

        /// <summary>
        /// Gets the OnDemandLoad setting for a specified class on this type. Class has to be a member
        /// of the specified type.
        /// This settings are relevant for loading bounded classes.
        /// </summary>
        /// <param name="forClass">The class argument that identifies the (bounded) class.</param>
        /// <returns></returns>
        public OnDemandLoad GetOnDemandLoadForClass(SPSClass forClass)
        {
            // A class with no entry reports Disabled.
            if (_onDemandLoadForClassId.ContainsKey(forClass.ID))
            {
                return _onDemandLoadForClassId[forClass.ID];
            }
            return OnDemandLoad.Disabled;
        }

        /// <summary>
        /// Set the OnDemandLoad option for a specified (bounded) class in this type. This class has to be an optional
        /// member of the specified type.
        /// </summary>
        /// <param name="forClass">The class updated with the new load option.</param>
        /// <param name="onDemandLoad">The specified OnDemandLoad Enum.</param>
        public void SetOnDemandLoadForClass(SPSClass forClass, OnDemandLoad onDemandLoad)
        {
            if (_onDemandLoadForClassId.ContainsKey(forClass.ID) && _onDemandLoadForClassId[forClass.ID] == onDemandLoad)
                return;

            // On-demand loading only makes sense for optional members, because mandatory classes
            // are always present.
            if (_classCollections[Mandatory].ContainsKey(forClass.ID) || _classCollections[MandatoryMulti].ContainsKey(forClass.ID))
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "OnDemandLoadForMandatoryClassInType");
            }

            _protectionManager.CheckTypeOnDemandLoadForClassChange(ID, forClass.ID);

            if (_onDemandLoadForClassId.ContainsKey(forClass.ID))
            {
                _onDemandLoadForClassId[forClass.ID] = onDemandLoad;
            }
            else
            {
                _onDemandLoadForClassId.Add(forClass.ID, onDemandLoad);
            }
            SetProperty();
        }


        #endregion

        #region --- relations -------------------------------------------------------------------

        internal void SetFlag(SchemaObjectFlag flag)
        {
            if (SchemaObjectType == null)
                return;

            Builder.ExecuteCommand(new TypeSetFlag(Manager, Builder, this, flag));
        }
        #endregion

        #region --- events ----------------------------------------------------------------------

        #region --- uniformity checks -----------------------------------------------------------

        /// <summary>
        /// Compares by reference against the four owned collections. Any other collection gives
        /// NotDefined.
        /// </summary>
        private Cardinality GetCardinalityForCollection(SPSClassCollection collection)
        {
            if (collection == _classCollections[Mandatory])
                return Cardinality.One;
            if (collection == _classCollections[MandatoryMulti])
                return Cardinality.OneOrMany;
            if (collection == _classCollections[Optional])
                return Cardinality.ZeroOrOne;
            if (collection == _classCollections[OptionalMulti])
                return Cardinality.ZeroOrMany;
            return Cardinality.NotDefined;
        }

        internal void OnCheckInsert(object source, SPSCollectionEventArgs eventArgs)
        {
            var newClass = eventArgs.Argument as SPSClass;
            var collection = source as SPSClassCollection;

            // an internal type is protected => do not manipulate the type
            if (!collection.IsInternalUpdate && IsInternalSchema && SPSDataEngine.Instance().IsProtected)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AddClassToSchemaType");
            }

            if (newClass.ClassType == ObjectClassType.PickupValueClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AddPickupToType"); 
            }

            if (newClass.ClassType == ObjectClassType.SimpleCustomCommonClass)
            {
                // A simple common class may only go into a single collection, Mandatory or
                // Optional.
                Cardinality card = GetCardinalityForCollection(collection);
                if (card == Cardinality.OneOrMany || card == Cardinality.ZeroOrMany)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSType), "AddSimpleClassToMulti");         
                }

                
            }


            if (newClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "AddSimpleTypeClass");               
            }

            if (!collection.IsInternalUpdate && !SchemaBuilder.IsValidName(newClass.Name))
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "InvalidNameForClass", newClass.Name);
            }

            _protectionManager.CheckClassAddToTypeAllowed(ID, newClass.ID);

        }
        #endregion

        #region --- change protocol -------------------------------------------------------------

        internal void OnAddClass(object source, SPSCollectionEventArgs eventArgs)
        {
            var newClass = eventArgs.Argument as SPSClass;
            var classCollection = source as SPSClassCollection;

            // Registering a new class with the builder and linking it to the type run in one
            // serializable transaction, so either both are recorded or neither is.
            var options = new SPSTransactionOptions(System.Data.IsolationLevel.Serializable);
            using (var tso = new SPSTransactionScope(SPSTransactionScopeOption.Required, options))
            {
                // check and add class to the classes collection
                if (SchemaObjectType != null && newClass.SchemaObjectClass == null && !Manager.ContainsClass(newClass.ID))
                {
                    this.Builder.CheckInsert(Builder.Classes, new SPSCollectionEventArgs(newClass.ID, newClass));
                    this.Builder.ClassAdd(this.Builder.Classes, new SPSCollectionEventArgs(newClass.ID, newClass));
                    if (!this.Builder.Classes.Contains(newClass.ID))
                    {
                        Builder.Classes.AddOnlyToCollection(newClass);
                    }
                }

                // Nothing is recorded for in-memory types, for classes already in the collection,
                // or for collections this type does not own.
                if (SchemaObjectType != null && !classCollection.Contains(newClass.ID)
                    && GetCardinalityForCollection(classCollection) != Cardinality.NotDefined)
                {
                    // New members always start with Custom protection. SetProtectionLevelForClass
                    // is used to change it.
                    Builder.ExecuteCommand(new ClassToTypeAdd(Manager, Builder, this, newClass, GetCardinalityForCollection(classCollection), ProtectionLevel.Custom));
                }
                tso.Complete();
            }
        }

        internal void ClassRemove(object source, SPSCollectionEventArgs eventArgs)
        {
            var @class = eventArgs.Argument as SPSClass;
            // In-memory types, or those without a manager, remove the class from the collection
            // only.
            if (Manager != null && SchemaObjectType != null)
            {
                Builder.ExecuteCommand(new ClassFromTypeRemove(Manager, Builder, this, @class));
            }

        }

        internal void OnCheckRemove(object source, SPSCollectionEventArgs eventArgs)
        {
            var collection = source as SPSClassCollection;

            // Basic internal, internal and staging types reject removals, except internal updates.
            if (!collection.IsInternalUpdate)
            {
                if (InternalType == InternalType.BasicInternal || InternalType == InternalType.Internal
                    || InternalType == InternalType.Staging)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSType), "RemoveClassFromSchemaType");
                }
            }

            var removedClass = eventArgs.Argument as SPSClass;

            // The simple type class is the base of a simple custom type and cannot be removed.
            if (removedClass.ClassType == ObjectClassType.SimpleCustomTypeClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSType), "RemoveSimpleTypeClassFromType");
            }

            _protectionManager.CheckClassRemoveFromTypeAllowed(ID, removedClass.ID);
        }
        #endregion

        #endregion

    }
}
