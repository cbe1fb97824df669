/*
 * Represents a schema class with its attribute collection, class type, reference class, history
 * flag and protection level, on top of SPSGroupMember. Public constructors make detached classes:
 * new ones with a checked class type, query-result classes tied to an existing reference class, or
 * copies of an ObjectClass whose internal attributes are dropped before it is detached again. When
 * attached, Initialize syncs attributes and flags from the ObjectClass. Renames and type changes
 * are checked by ClassProtectionManager, and edits are sent to the builder as commands; when
 * detached they only change fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Schema.Internal.SchemaProtection;

namespace talnerex.SPS.DataLayer.Schema {

    [DebuggerDisplay("Name={Name}, ClassType={_classType}")]
    public class SPSClass : SPSGroupMember
    {

        private SPSAttributeCollection _attributeCollection;
        private ObjectClassType _classType;
        private Guid _referenceClassId;
        private bool _disableHistory;
        /// <summary>
        /// Field initializers run before the base constructor, so these defaults, including a
        /// protection manager with a null manager, are in place when SPSBase calls the Initialize
        /// override.
        /// </summary>
        private ProtectionLevel _protectionLevel = ProtectionLevel.Custom;
        private ClassProtectionManager _protectionManager = new ClassProtectionManager(null);


        /// <summary>
        /// The class type is set before the checks. The reference class must differ from this
        /// class's own ID and be known to the engine's BaseSchemaManager; passing the same Guid as
        /// id and referenceClassID throws ReferenceClassAddSelfReference.
        /// </summary>
        public SPSClass(Guid id, String name, Guid referenceClassID) : base(id, name, InternalType.NotInternal) {
            _classType = ObjectClassType.QueryResultClass;
            if (referenceClassID == id) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ReferenceClassAddSelfReference", referenceClassID);
            }

            if (!SPSDataEngine.Instance().BaseSchemaManager.ContainsClass(referenceClassID)) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ReferenceClassIDNotExists", referenceClassID);
            }

            _referenceClassId = referenceClassID;
            _attributeCollection = new SPSAttributeCollection(this, null);
            _disableHistory = false;
            _protectionLevel = ProtectionLevel.Custom;
        }

        public SPSClass(Guid id, String name) : this(id, name, ObjectClassType.CustomClass) {}

        /// <summary>
        /// Only six custom or simple types are accepted; others such as BasicSchemaClass throw
        /// ClassTypeIllegal.
        /// </summary>
        public SPSClass(Guid id, String name, ObjectClassType classType) : base(id, name, InternalType.NotInternal) {
            if (classType != ObjectClassType.CustomClass &&
                classType != ObjectClassType.CustomCommonClass &&
                classType != ObjectClassType.ViewBasedClass &&
                classType != ObjectClassType.PickupValueClass &&
                classType != ObjectClassType.SimpleCustomCommonClass &&
                classType != ObjectClassType.SimpleCustomTypeClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ClassTypeIllegal");
            }

            _classType = classType;
            _protectionLevel = ProtectionLevel.Custom;

            _attributeCollection = new SPSAttributeCollection(this, null);
        }

        /// <summary>
        /// The base constructor attaches objectClass and fills the attribute collection through
        /// Initialize, with a null manager. Internal-schema attributes are then removed from the
        /// collection only, and clearing InternalObject leaves a detached copy whose class-level
        /// edits issue no commands.
        /// </summary>
        public SPSClass(ObjectClass objectClass, SchemaBuilder builder) : base(objectClass, builder, null) {
            if (objectClass.IsSchemaObject != InternalType.NotInternal) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "CannotInitSPSClassFromInternalObjectClass");
            }

            // ToList materializes the IDs first, so the collection is not modified while it is
            // being enumerated.
            List<Guid> internalAttribute = _attributeCollection.Values.Cast<SPSAttribute>().Where(attribute => attribute.IsInternalSchema).Select(attribute => attribute.ID).ToList();

            foreach (Guid attributeID in internalAttribute) {
                _attributeCollection.RemoveOnlyFromCollection(attributeID);
            }
            InternalObject = null;
        }

        /// <summary>
        /// Works like the public copy constructor but has no builder and does not reject internal
        /// object classes.
        /// </summary>
        internal SPSClass(ObjectClass objectClass) : base(objectClass, null, null) {
            List<Guid> internalAttribute = _attributeCollection.Values.Cast<SPSAttribute>().Where(attribute => attribute.IsInternalSchema).Select(attribute => attribute.ID).ToList();

            foreach (Guid attributeID in internalAttribute) {
                _attributeCollection.RemoveOnlyFromCollection(attributeID);
            }
            InternalObject = null;
        }

        /// <summary>
        /// Unlike the public constructors, this accepts any class type and internal type without
        /// validation.
        /// </summary>
        internal SPSClass(Guid id, String name, InternalType isInternalType, ObjectClassType classType) : base(id, name, isInternalType) {
            _classType = classType;
            _protectionLevel = ProtectionLevel.Custom;

            _attributeCollection = new SPSAttributeCollection(this, null);
        }

        /// <summary>
        /// During the base constructor the field default with a null manager is active; the
        /// manager-bound protection manager replaces it afterwards.
        /// </summary>
        internal SPSClass(ObjectClass objectClass, SchemaBuilder builder, SchemaManager manager) : base(objectClass, builder, manager) {
            _protectionManager = new ClassProtectionManager(manager);
        }

        /// <summary>
        /// IsInitialize stays true for the whole sync. Attributes whose ID is already present are
        /// re-initialized in place and the rest are created; then any attribute whose name is
        /// missing from the table is removed.
        /// </summary>
        private void FillAttributeCollection(SPSAttributeCollection attributeCollection) {
            _attributeCollection.IsInitialize = true;
            foreach (ObjectAttribute attribute in SchemaObjectClass.AttributeTable) {
                if (_attributeCollection.ContainsKey(attribute.ID)) {
                    _attributeCollection[attribute.ID].Initialize(attribute, Builder, Manager);
                    _attributeCollection[attribute.ID].Initialize();
                }
                else {
                    SPSAttribute spsAttribute = new SPSAttribute(attribute, Builder, Manager);
                    _attributeCollection.Add(spsAttribute);
                }
            }

            foreach (SPSAttribute attribute in _attributeCollection.Values) {
                if (!SchemaObjectClass.AttributeTable.Contains(attribute.Name)) {
                    _attributeCollection.Remove(attribute.ID);
                }
            }
            _attributeCollection.IsInitialize = false;
        }

        /// <summary>
        /// Called from SPSBase's loading Initialize after the builder and manager fields are set.
        /// The collection has no initializer, so on the first load it is created with the builder;
        /// later only its builder is updated. Class values are read after the attributes are
        /// synced.
        /// </summary>
        internal override void Initialize() {
            if (_attributeCollection == null) {
                _attributeCollection = new SPSAttributeCollection(this, Builder);
            }
            else {
                _attributeCollection.Builder = Builder;
            }

            FillAttributeCollection(_attributeCollection);
            _classType = SchemaObjectClass.ClassType;
            _referenceClassId = SchemaObjectClass.ReferenceClassID;
            _disableHistory = SchemaObjectClass.DisableHistory;
            _protectionLevel = SchemaObjectClass.ProtectionLevel;
            base.Initialize();
        }

        internal void InitPickups() {
            // Only attributes marked Pickup are initialized from their schema object attribute;
            // the rest are left unchanged.
            foreach (SPSAttribute attribute in _attributeCollection.Values) {
                if (attribute.PickupAttribute == PickupAttribute.Pickup) {
                    attribute.InitPickupFromSchemaObjectAttribute();
                }
            }
        }

        /// <summary>
        /// Runs when Builder or Manager receives a new reference. A null builder leaves the
        /// collection's builder unchanged, and the protection manager is rebuilt for the current
        /// manager, which may be null.
        /// </summary>
        internal override void ReInit() {
            if (Builder != null) {
                _attributeCollection.Builder = Builder;
            }
            _protectionManager = new ClassProtectionManager(Manager);
            base.ReInit();
        }

        /// <summary>
        /// Virtual, so SPSBase's constructor already applies this limit when checking the name.
        /// </summary>
        public override int AllowedNameLength => ObjectClass.AllowedClassNameLength;

        public ProtectionLevel ProtectionLevel {
            get => _protectionLevel;
            // Same value returns early; a real change throws while the engine is protected,
            // otherwise it is stored and sent as a command when attached.
            set {
                if (_protectionLevel != value) {
                    if (SPSDataEngine.Instance().IsProtected) {
                        throw new SPSSchemaBuilderException(typeof(SPSClass), "ProtectionLevelChangeNotAllowed");
                    }

                    _protectionLevel = value;
                    SetProperty();
                }
            }
        }

        /// <summary>
        /// Validity and length are checked before the same-name early return, so an invalid name
        /// throws even when unchanged. BasicSchemaTypeClass, CustomTypeClass and BasicSchemaClass
        /// classes cannot be renamed, and a detached class only changes its name.
        /// </summary>
        public void RenameSPSClass(String newName) {
            if (newName == null) throw new ArgumentNullException("newName");
            if (!SchemaBuilder.IsValidName(newName)) {
                throw new SPSSchemaBuilderException(typeof(SPSBase), "InvalidSchemaEntityName", newName);
            }

            CheckNameLength(newName);
            if (Name == newName) {
                return;
            }

            if (_classType == ObjectClassType.BasicSchemaTypeClass ||
                _classType == ObjectClassType.CustomTypeClass ||
                _classType == ObjectClassType.BasicSchemaClass) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ClassRenameIllegal");
            }

            // The protection check runs before the name is set, so a rejected rename on an
            // attached class leaves the old name in this object.
            if (SchemaObjectClass != null) {
                ProtectionManager.CheckClassRenameAllowed(ID);
            }
            Name = newName;
            if (SchemaObjectClass == null) {
                //Only if class was created
                return;
            }

            SetProperty();
        }

        /// <summary>
        /// The same type returns early before any rule. Only CustomCommonClass or CustomClass may
        /// change, and only to those or SimpleCustomTypeClass; CustomClass to SimpleCustomTypeClass
        /// passes, SimpleCustomTypeClass to CustomClass throws ChangeFromClassTypeIllegal.
        /// </summary>
        public void ChangeClassType(ObjectClassType newClassType) {
            if (_classType == newClassType) {
                return;
            }

            if (_classType != ObjectClassType.CustomCommonClass &&
                _classType != ObjectClassType.CustomClass) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ChangeFromClassTypeIllegal");
            }

            if (newClassType != ObjectClassType.CustomCommonClass &&
                newClassType != ObjectClassType.CustomClass &&
                newClassType != ObjectClassType.SimpleCustomTypeClass) {
                throw new SPSSchemaBuilderException(typeof(SPSClass), "ChangeToClassTypeIllegal");
            }

            // As with renaming, ChangeClassTypeAllowed runs before the type is set, so a throw
            // there keeps the old type.
            if (SchemaObjectClass != null) {
                ProtectionManager.ChangeClassTypeAllowed(ID);
            }
            _classType = newClassType;
            if (SchemaObjectClass == null) {
                //If class was created only
                return;
            }

            SetProperty();
        }

        /// <summary>
        /// Shared by the class-level setters; detached classes skip the command, attached ones send
        /// a ClassPropertyChanger built with this object.
        /// </summary>
        private void SetProperty() {
            if (SchemaObjectClass == null) {
                return;
            }

            Builder.ExecuteCommand(new ClassPropertyChanger(Manager, Builder, this));
        }

        public DisplayNameLanguageIndexer DisplayNameLCID {
            get => DisplayNameIndexer;
        }

        public String DisplayName {
            get => InternalDisplayName;
            set => InternalDisplayName = value;
        }

        public SPSCultureInfoCollection SPSCultureInfo {
            get => CultureInfo;
        }

        public ObjectClassType ClassType => _classType;

        /// <summary>
        /// These internal setters write the fields directly, skipping protection checks and
        /// commands.
        /// </summary>
        internal ObjectClassType InternalClassType {
            set => _classType = value;
        }

        internal bool InternalDisableHistory {
            set => _disableHistory = value;
        }

        internal ProtectionLevel InternalProtectionLevel {
            set => _protectionLevel = value;
        }

        public bool DisableHistory
        {
            get => _disableHistory;
            set
            {
                // Both branches store the value; only an attached class also sends the property
                // command.
                if (_disableHistory == value) return;
                if (SchemaObjectClass == null) {
                    _disableHistory = value;
                    return;
                }
                _disableHistory = value;
                SetProperty();
            }
        }

        public Guid ReferenceClassID {
            get => _referenceClassId;
        }

        public Guid LanguageClassID {
            get {
                // Guid.Empty when detached; LanguageClassName is null when detached or when the
                // schema manager holds no class with that ID.
                if (SchemaObjectClass != null) {
                    return SchemaObjectClass.LanguageClassID;
                }
                return Guid.Empty;
            }
        }

        public String LanguageClassName {
            get {
                if (SchemaObjectClass != null && SchemaObjectClass.SchemaManager.ContainsClass(LanguageClassID)) {
                    return SchemaObjectClass.SchemaManager.GetClass(LanguageClassID).Name;
                }
                return null;
            }
        }

        public SPSAttributeCollection AttributeCollection => _attributeCollection;


        public ObjectClass SchemaObjectClass => (ObjectClass) InternalObject;

        internal ClassProtectionManager ProtectionManager => _protectionManager;

        internal void SetFlagSchemaObject(SchemaObjectFlag flag) {
            // Detached classes ignore the flag; attached ones send it as a ClassSetFlag command.
            if (SchemaObjectClass == null) {
                return;
            }

            Builder.ExecuteCommand(new ClassSetFlag(Manager, Builder, this, flag));
        }

        public override SPSGroupMemberType GroupMemberType => SPSGroupMemberType.Class;
    }
}
