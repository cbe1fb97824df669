/*
 * Models one attribute of a schema class for the schema builder. It holds the attribute's value
 * type, length, scale, precision, null rule, default value, protection settings and pickup link,
 * and it guards every change to them. It is either detached, with no wrapped ObjectAttribute or no
 * containing class, or attached. While detached, setters only change fields. Once attached, most
 * setters refuse classes of the basic schema type, custom type or relation helper kinds, ask the
 * containing class's ProtectionManager for permission, update the field and then call SetProperty,
 * which sends an AttributePropertyChanger command through Builder. Pickup attributes copy their
 * type from a target attribute when constructed, or find their target class and name lazily from
 * the implemented relation of the wrapped ObjectAttribute.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using talnerex.SPS.DataLayer.Schema.Command;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema;

/// <summary>
/// Shows the name and the stored value type in the debugger, so attributes can be told apart
/// without expanding them.
/// </summary>
[DebuggerDisplay("Name={Name}, ValueType={_attributeValueType}")]
public class SPSAttribute
    : SPSBase
{
    /// <summary>
    /// The collection this attribute was added to, set through ContainingAttributeCollection. Its
    /// ContainingClass supplies the class type and the ProtectionManager used by the attached
    /// branches of the setters. It stays null while the attribute belongs to no collection.
    /// </summary>
    private SPSAttributeCollection _containingAttributeCollection;
    private AttributeProxyRole _useForProxy;
    private AttributePrimaryKey _primaryKey;
    private AttributeType _attributeValueType;
    private AttributeReadOnly _readOnly;
    /// <summary>
    /// Holds the default after DefaultValue's conversion, so it is typed to match
    /// _attributeValueType: "42" given for an IntType attribute is stored as the int 42.
    /// </summary>
    private object _defaultValue;
    /// <summary>
    /// Target class of a pickup attribute. It is set by the pickup constructor, or filled on first
    /// read of PickupClass by InitPickupFromSchemaObjectAttribute.
    /// </summary>
    private SPSClass _pickupClass;
    /// <summary>
    /// Name of the attribute read from _pickupClass. It is filled the same two ways as
    /// _pickupClass.
    /// </summary>
    private string _pickupAttributeName;
    private LanguageDependent _languageDependent;
    private AttributeIndexType _hasIndex;
    private AttributeAllowNull _allowNull;
    private bool _disableHistory;

    #region ctor
    /// <summary>
    /// Shorthand that marks the attribute ForProxy and continues into the overload below.
    /// </summary>
    public SPSAttribute(Guid id, string name, AttributeAllowNull allowNull, AttributeType attributeValueType, int attributeLength)
        : this(id, name, allowNull, attributeValueType, attributeLength, AttributeProxyRole.ForProxy) { }

    /// <summary>
    /// Public path to the internal constructor with NotInternal and history enabled. It then raises
    /// the protection level from the NotSet default to Custom.
    /// </summary>
    public SPSAttribute(Guid id, string name, AttributeAllowNull allowNull, AttributeType attributeValueType, int attributeLength, AttributeProxyRole useForProxy)
        : this(id, name, allowNull, attributeValueType, attributeLength, useForProxy, InternalType.NotInternal, false)
    {
        _protectionLevel = ProtectionLevel.Custom;
    }

    /// <summary>
    /// Builds a pickup attribute that is marked ForProxy; all checks happen in the overload below.
    /// </summary>
    public SPSAttribute(Guid id, string name, AttributeAllowNull allowNull, SPSClass pickupClass, string pickupAttributeName)
        : this(id, name, allowNull, AttributeProxyRole.ForProxy, pickupClass, pickupAttributeName)
    {
    }

    /// <summary>
    /// NotSet stays in place for attributes built through the internal constructor; the public
    /// constructors overwrite it with Custom.
    /// </summary>
    private ProtectionLevel _protectionLevel = ProtectionLevel.NotSet;
    private AttributeDataProtection _dataProtectionIgnored = AttributeDataProtection.NotIgnored;
    /// <summary>
    /// Length, scale and precision default to zero. Only the pickup constructor, Initialize and the
    /// resize methods change them.
    /// </summary>
    private int _attributeLength = 0;
    private int _scale = 0;
    private int _precision = 0;

    /// <summary>
    /// Builds a pickup attribute whose value type, length, scale and precision are copied from the
    /// named attribute of pickupClass rather than passed in. It throws if pickupClass is not yet
    /// attached to the schema, if the name is missing from its attribute table, or if the target is
    /// a blob, text or virtual attribute or allows null.
    /// </summary>
    public SPSAttribute(Guid id, string name, AttributeAllowNull allowNull, AttributeProxyRole useForProxy, SPSClass pickupClass, string pickupAttributeName)
        : base(id, name, InternalType.NotInternal)
    {
        if (pickupClass == null)
            throw new ArgumentNullException(nameof(pickupClass));
        if (pickupAttributeName == null)
            throw new ArgumentNullException(nameof(pickupAttributeName));

        _allowNull = allowNull;
        _useForProxy = useForProxy;
        _defaultValue = null;
        _primaryKey = AttributePrimaryKey.NotPrimaryKey;
        _hasIndex = AttributeIndexType.NoIndex;
        PickupAttribute = PickupAttribute.Pickup;
        _pickupClass = pickupClass;
        _pickupAttributeName = pickupAttributeName;
        _languageDependent = LanguageDependent.NotSupported;
        _disableHistory = false;
        AutoIncrement = false;
        AutoNumbering = false;
        _readOnly = AttributeReadOnly.AllowWrite;
        _protectionLevel = ProtectionLevel.Custom;
        _dataProtectionIgnored = AttributeDataProtection.NotIgnored;

        // take the value type from the pickup class attribute this attribute points to
        if (_pickupClass.SchemaObjectClass == null)
        {
            // Pickupclass not attached to schema manager yet
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupNotInSchema");
        }
        else
        {
            // Looks the target up by name in the schema class's AttributeTable, which is why
            // pickupClass must already have a SchemaObjectClass.
            if (_pickupClass.SchemaObjectClass.AttributeTable.Contains(_pickupAttributeName))
            {
                ObjectAttribute objClassAttr = _pickupClass.SchemaObjectClass.AttributeTable[_pickupAttributeName];
                // Blob and text targets, and virtual ones, are refused before any setting is
                // copied.
                if ((objClassAttr.AttributeValueType == AttributeType.BlobType) || (objClassAttr.AttributeValueType == AttributeType.TextType) || (objClassAttr.IsVirtual))
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupAttributeTypeInvalid", pickupClass.Name, pickupAttributeName, objClassAttr.AttributeValueType);
                }
                // The target must not allow null, so a pickup never refers to an attribute that
                // could be empty.
                if (objClassAttr.AllowNull == AttributeAllowNull.AllowNull)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupAttributeAllowNullInvalid", pickupClass.Name, pickupAttributeName);
                }
                // For example, a DecimalType target with scale 4 and precision 18 gives this
                // attribute DecimalType, scale 4 and precision 18.
                _attributeValueType = objClassAttr.AttributeValueType;
                _attributeLength = objClassAttr.AttributeLength;
                _scale = objClassAttr.Scale;
                _precision = objClassAttr.Precision;
            }
            else
            {
                // Reached when the pickup class exists but has no attribute with the given name.
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupAttributeNotFound", _pickupAttributeName);
            }
        }
    }

    // internal ctor for system classes
    internal SPSAttribute(Guid id, string name, AttributeAllowNull allowNull,
        AttributeType attributeValueType, int attributeLength, AttributeProxyRole useForProxy, InternalType isInternalType, bool disableHistory)
        : base(id, name, isInternalType, true)
    {
        // The internal constructor used for system classes. The base call passes an extra true,
        // and history can be switched off from the start. VirtualRelationEnd and Unknown types are
        // accepted only when isInternalType is not NotInternal.
        _allowNull = allowNull;
        _disableHistory = disableHistory;
        if (isInternalType == InternalType.NotInternal)
        {
            if (attributeValueType == AttributeType.VirtualRelationEnd)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "AttributeTypeVirtualInternalOnly");
            }

            if (attributeValueType == AttributeType.Unknown)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "AttributeTypeUnknownInternalOnly");
            }
        }
        // Language dependence starts as NotSupported here. Only the LanguageDependent setter,
        // Initialize or InternalLanguageDependent can change it later.
        _languageDependent = LanguageDependent.NotSupported;
        _attributeValueType = attributeValueType;
        _attributeLength = attributeLength;
        _useForProxy = useForProxy;

        // null or empty
        _defaultValue = null;
        _primaryKey = AttributePrimaryKey.NotPrimaryKey;
        _hasIndex = AttributeIndexType.NoIndex;
        _scale = 0;
        _precision = 0;
        // Attributes built from an explicit value type are never pickups. This is what keeps
        // PickupClass and PickupAttributeName from trying to resolve a relation.
        PickupAttribute = PickupAttribute.NoPickup;
        _readOnly = AttributeReadOnly.AllowWrite;
        _dataProtectionIgnored = AttributeDataProtection.NotIgnored;
    }

    /// <summary>
    /// Builds from an existing schema attribute with no manager and rejects internal schema
    /// attributes. Pickup class and name are resolved before InternalObject is cleared. After
    /// clearing, SchemaObjectAttribute is null, the instance counts as detached and
    /// InitPickupFromSchemaObjectAttribute would throw.
    /// </summary>
    public SPSAttribute(ObjectAttribute objectAttribute, SchemaBuilder builder)
        : base(objectAttribute, builder, null)
    {
        if (objectAttribute.IsInternalSchema)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "CannotInitSPSAttributeFromInternalObjectAttribute");
        }

        if (PickupAttribute == PickupAttribute.Pickup)
        {
            InitPickupFromSchemaObjectAttribute();
        }
        InternalObject = null;
    }

    /// <summary>
    /// Keeps InternalObject and the manager, so the instance stays attached. Later setter changes
    /// then go through SetProperty as commands.
    /// </summary>
    internal SPSAttribute(ObjectAttribute objectAttribute, SchemaBuilder builder, SchemaManager manager)
        : base(objectAttribute, builder, manager)
    {
        if (PickupAttribute == PickupAttribute.Pickup)
        {
            InitPickupFromSchemaObjectAttribute();
        }
    }
    #endregion

    #region initialization
    /// <summary>
    /// Copies every stored setting from the wrapped ObjectAttribute into the fields, including
    /// PickupAttribute. It needs SchemaObjectAttribute to be non-null. Pickup class and name are
    /// not copied here; they are resolved from the relation on demand.
    /// </summary>
    internal override void Initialize()
    {
        //Init empty objects only
        _allowNull = SchemaObjectAttribute.AllowNull;
        _disableHistory = SchemaObjectAttribute.DisableHistory;
        _attributeValueType = SchemaObjectAttribute.AttributeValueType;
        _attributeLength = SchemaObjectAttribute.AttributeLength;
        _useForProxy = SchemaObjectAttribute.UseForProxy;
        _defaultValue = SchemaObjectAttribute.DefaultValue;
        _primaryKey = SchemaObjectAttribute.PrimaryKey;
        _hasIndex = SchemaObjectAttribute.HasIndex;
        _scale = SchemaObjectAttribute.Scale;
        _precision = SchemaObjectAttribute.Precision;
        _languageDependent = SchemaObjectAttribute.LanguageDependent;
        _readOnly = SchemaObjectAttribute.ReadOnly;
        AutoNumbering = SchemaObjectAttribute.AutoNumbering;
        AutoIncrement = SchemaObjectAttribute.AutoIncrement;
        AutoIncrementSeed = SchemaObjectAttribute.AutoIncrementSeed;
        _protectionLevel = SchemaObjectAttribute.ProtectionLevel;
        _dataProtectionIgnored = SchemaObjectAttribute.DataProtectionIgnored;

        PickupAttribute = SchemaObjectAttribute.PickupAttribute;
    }

    /// <summary>
    /// Nothing is cached that needs refreshing, so re-initialisation does nothing for attributes.
    /// </summary>
    internal override void ReInit() { }
    #endregion

    #region Properties
    /// <summary>
    /// The name length limit comes from ObjectAttribute and is what CheckNameLength in
    /// RenameSPSAttribute enforces.
    /// </summary>
    public override int AllowedNameLength => ObjectAttribute.AllowedAttributeNameLength;

    /// <summary>
    /// Null whenever InternalObject is null, for example after the public ObjectAttribute
    /// constructor. Most setters use this to pick their detached branch.
    /// </summary>
    public ObjectAttribute SchemaObjectAttribute => (ObjectAttribute)InternalObject;

    /// <summary>
    /// Validates the new name's characters and length in every state. Detached, it just renames.
    /// Attached, it refuses type and helper classes and names already used in the same class, asks
    /// the ProtectionManager, renames and then issues SetProperty. Renaming an attached attribute
    /// to its current name does nothing.
    /// </summary>
    public void RenameSPSAttribute(string newName)
    {
        if (newName == null)
            throw new ArgumentNullException(nameof(newName));

        if (!SchemaBuilder.IsValidName(newName))
        {
            throw new SPSSchemaBuilderException(typeof(SPSBase), "InvalidSchemaEntityName", newName);
        }

        CheckNameLength(newName);
        // Validation runs before this branch, so an invalid name fails even on a detached
        // attribute.
        if (!IsAttached)
        {
            Name = newName;
        }
        else if (newName != Name)
        {
            if (!IsPropertyChangeAllowed)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "RenameAttributeTypeInternalClass");
            }

            SPSClass containingClass = _containingAttributeCollection.ContainingClass;
            // A non-null result means another attribute of the containing class already has the
            // name. The check uses the exact new name as given.
            if (containingClass.AttributeCollection.FromName(newName) != null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ClassHasAttributeWithName", containingClass.Name, newName);
            }

            // The protection check comes before Name is assigned, so a refusal leaves the old name
            // in place.
            containingClass.ProtectionManager.CheckAttributeRenameAllowed(containingClass.ID, ID);
            Name = newName;

            SetProperty();
        }
    }

    /// <summary>
    /// True only when the wrapped schema attribute, the containing collection and that collection's
    /// class are all present.
    /// </summary>
    private bool IsAttached
    {
        get
        {
            return (SchemaObjectAttribute == null
                || _containingAttributeCollection == null
                || _containingAttributeCollection.ContainingClass == null) != true;
        }
    }

    /// <summary>
    /// False for the basic schema type, custom type and relation helper class kinds, and true for
    /// any other class type. Its callers check IsAttached first, so ContainingClass is not null
    /// when this runs.
    /// </summary>
    private bool IsPropertyChangeAllowed
    {
        get
        {
            SPSClass containingClass = _containingAttributeCollection.ContainingClass; // can be null
            if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Unlike most other settings, the protection level needs no containing class and no
    /// ProtectionManager permission.
    /// </summary>
    public ProtectionLevel ProtectionLevel
    {
        get
        {
            return _protectionLevel;
        }

        set
        {
            // Assigning the current value is a no-op, so it neither throws after protection nor
            // issues a command.
            if (_protectionLevel != value)
            {
                // only allowed until protection is called
                if (SPSDataEngine.Instance().IsProtected)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ProtectionLevelChangeNotAllowed");
                }
                _protectionLevel = value;
                SetProperty();
            }
        }
    }

    /// <summary>
    /// Follows the same rule as ProtectionLevel: it is freely changeable until the data engine is
    /// protected and frozen after that.
    /// </summary>
    public AttributeDataProtection DataProtectionIgnored
    {
        get
        {
            return _dataProtectionIgnored;
        }

        set
        {
            if (_dataProtectionIgnored != value)
            {
                // only allowed until protection is called
                if (SPSDataEngine.Instance().IsProtected)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DataProtectionChangeNotAllowed");
                }
                _dataProtectionIgnored = value;
                SetProperty();
            }
        }
    }

    /// <summary>
    /// Turns a decimal with scale 4 into Currency. Any other type or scale throws; DecimalType with
    /// scale 2, for example, is refused. Detached attributes change at once, and attached ones go
    /// through the class-type check, the protection check and SetProperty.
    /// </summary>
    public void ChangeToCurrency()
    {
        // The scale test uses the current field, so ResizeDecimal to scale 4 must come first when
        // the scale differs.
        if (!(_attributeValueType == AttributeType.DecimalType && _scale == 4))
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ChangeToCurrencyAttributeNotDecimal");
        }

        if (SchemaObjectAttribute == null || _containingAttributeCollection == null
            || _containingAttributeCollection.ContainingClass == null)
        {
            _attributeValueType = AttributeType.Currency;
        }
        else
        {
            SPSClass containingClass = _containingAttributeCollection.ContainingClass;
            if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ChangeToCurrencyAttributeInternalClass");
            }

            containingClass.ProtectionManager.CheckAttributeChangeToCurrencyAllowed(containingClass.ID, ID);
            _attributeValueType = AttributeType.Currency;

            SetProperty();
        }
    }

    /// <summary>
    /// Sets scale and precision of a DecimalType attribute as given, without range checks here.
    /// Currency attributes are rejected because the type must still be DecimalType.
    /// </summary>
    public void ResizeDecimal(int scale, int precision)
    {
        if (_attributeValueType != AttributeType.DecimalType)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ResizeAttributeNotDecimal");
        }

        if (SchemaObjectAttribute == null || _containingAttributeCollection == null
            || _containingAttributeCollection.ContainingClass == null)
        {
            // Detached: both values are stored and no command is sent.
            _scale = scale;
            _precision = precision;
        }
        else
        {
            SPSClass containingClass = _containingAttributeCollection.ContainingClass;
            if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ResizeAttributeInternalClass");
            }

            // The permission check runs before either field changes, so a refusal leaves both
            // untouched.
            containingClass.ProtectionManager.CheckAttributeResizeDecimalAllowed(containingClass.ID, ID);
            _scale = scale;
            _precision = precision;

            SetProperty();
        }
    }

    /// <summary>
    /// Changes a StringType attribute to TextType. StringTypeShort is refused. The detached cases,
    /// with no schema attribute or no containing class, only change the field.
    /// </summary>
    public void ConvertToText()
    {
        if (_attributeValueType != AttributeType.StringType)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ConvertAttributeNotString");
        }

        if (SchemaObjectAttribute == null)
        {
            _attributeValueType = AttributeType.TextType;
        }
        else if (_containingAttributeCollection == null ||
              _containingAttributeCollection.ContainingClass == null)
        {
            _attributeValueType = AttributeType.TextType;
        }
        else
        {
            SPSClass containingClass = _containingAttributeCollection.ContainingClass;
            if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ConvertAttributeInternalClass");
            }

            // Attached case: the class-type check and the ProtectionManager must both pass before
            // the type changes and the command is sent.
            containingClass.ProtectionManager.CheckAttributeConvertToTextAllowed(containingClass.ID, ID);
            _attributeValueType = AttributeType.TextType;

            SetProperty();
        }
    }

    /// <summary>
    /// Sets the length of a StringType or StringTypeShort attribute. newSize is stored as given,
    /// and the two detached cases skip all checks.
    /// </summary>
    public void ResizeSPSAttribute(int newSize)
    {
        if (_attributeValueType != AttributeType.StringType && _attributeValueType != AttributeType.StringTypeShort)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ResizeAttributeNotString");
        }

        if (SchemaObjectAttribute == null)
        {
            _attributeLength = newSize;
        }
        else if (_containingAttributeCollection == null ||
              _containingAttributeCollection.ContainingClass == null)
        {
            _attributeLength = newSize;
        }
        else
        {
            SPSClass containingClass = _containingAttributeCollection.ContainingClass;
            if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ResizeAttributeInternalClass");
            }

            // The protection check runs before the length changes, so a refusal leaves the old
            // length in place.
            containingClass.ProtectionManager.CheckAttributeResizeStringAllowed(containingClass.ID, ID);
            _attributeLength = newSize;

            SetProperty();
        }
    }

    /// <summary>
    /// Unchanged values are ignored. A detached attribute takes the new rule directly. An attached
    /// one must also not belong to the internal schema and must pass the ProtectionManager before
    /// SetProperty runs.
    /// </summary>
    public AttributeAllowNull AllowNull
    {
        get
        {
            return _allowNull;
        }
        set
        {
            if (_allowNull != value)
            {
                if (IsAttached == false)
                {
                    _allowNull = value;
                }
                else
                {
                    if (IsPropertyChangeAllowed == false)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "SetNullAttributeTypeInternalClass");
                    }
                    if (IsInternalSchema)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "SetNullAttributeTypeInternal");
                    }

                    SPSClass containingClass = _containingAttributeCollection.ContainingClass;
                    containingClass.ProtectionManager.CheckAttributeChangeAllowNullAllowed(containingClass.ID, ID);
                    _allowNull = value;

                    SetProperty();
                }
            }
        }
    }
    /// <summary>
    /// Comes from the containing collection, set through ContainingAttributeCollection.
    /// </summary>
    public SPSClass BelongsToClass => _containingAttributeCollection.ContainingClass;

    /// <summary>
    /// Checks and converts a non-null default against the current value type. Strings are parsed
    /// into the type's CLR value, and failed parses are swallowed so the string remains and the
    /// type check that follows throws. An equal non-null value does nothing. Otherwise the
    /// ProtectionManager is consulted when a containing class exists, and a command is sent when
    /// attached.
    /// </summary>
    public object DefaultValue
    {
        get
        {
            return _defaultValue;
        }
        set
        {
            #region argument checking
            // Null skips all type checks, so any attribute type, including Blob, can be given a
            // null default.
            if (value != null)
            {
                switch (_attributeValueType)
                {
                    case AttributeType.StringType:
                    case AttributeType.TextType:
                    case AttributeType.StringTypeShort:
                        if (!(value is string))
                        {
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "string");
                        }
                        break;
                    // A Guid may be given as a Guid or as its string form; an unparseable string
                    // falls through to the exception.
                    case AttributeType.GuidType:
                        if (value is string)
                        {
                            try
                            {
                                value = new Guid((string)value);
                            }
                            catch { }
                        }
                        if (!(value is Guid))
                        {
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "Guid");
                        }
                        break;
                    // int.Parse uses the current culture. "12" becomes 12, and "abc" stays a
                    // string and throws.
                    case AttributeType.IntType:
                        if (value is string)
                        {
                            try
                            {
                                value = int.Parse((string)value);
                            }
                            catch { }
                        }
                        if (!(value is int))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "int");
                        break;
                    // DateTime.Parse also uses the current culture, so the same date string can be
                    // read differently on machines with different settings.
                    case AttributeType.DateType:
                        if (value is string)
                        {
                            try
                            {
                                value = DateTime.Parse((string)value);
                            }
                            catch { }
                        }
                        if (!(value is DateTime))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "DateTime");
                        break;
                    case AttributeType.LongType:
                        if (value is string)
                        {
                            try
                            {
                                value = long.Parse((string)value);
                            }
                            catch { }
                        }
                        if (!(value is long))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "long");
                        break;
                    // A new NumberFormatInfo is culture-independent, so "1.5" parses as 1.5
                    // whatever the thread culture is, and a value written with a comma separator
                    // fails.
                    case AttributeType.FloatType:
                        if (value is string)
                        {
                            try
                            {
                                value = float.Parse((string)value, new NumberFormatInfo());
                            }
                            catch { }
                        }
                        if (!(value is float))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueMustBeType", "Single");
                        break;
                    // BitType takes a bool or what bool.Parse accepts, such as "True" or "false".
                    case AttributeType.BitType:
                        if (value is string)
                        {
                            try
                            {
                                value = bool.Parse((string)value);
                            }
                            catch { }
                        }
                        if (!(value is bool))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultOfTypeMustBeType", "BitType", "bool");
                        break;
                    // Decimal and Currency share the culture-independent parse, so "19.99" becomes
                    // the decimal 19.99.
                    case AttributeType.DecimalType:
                    case AttributeType.Currency:
                        if (value is string)
                        {
                            try
                            {
                                value = decimal.Parse((string)value, new NumberFormatInfo());
                            }
                            catch { }
                        }
                        if (!(value is decimal))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultOfTypeMustBeType", "DecimalType", "decimal");
                        break;
                    // BoolType is stored as int, not bool. Only 1 or 0, given as int or as the
                    // strings "1" and "0", pass; a bool true is rejected.
                    case AttributeType.BoolType:
                        if (value is string)
                        {
                            if (value as string == "1")
                            {
                                value = 1;
                            }
                            else if (value as string == "0")
                            {
                                value = 0;
                            }
                        }
                        if (!(value is int) || ((int)value != 1 && (int)value != 0))
                            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultOfTypeMustBeType", "1/0");
                        break;

                    // These three types never accept a non-null default. Types not listed in the
                    // switch are accepted without checks.
                    case AttributeType.CurrencyCode:
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueForTypeNotAllowed", "CurrencyCode");
                    case AttributeType.BlobType:
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueForTypeNotAllowed", "Blob");
                    case AttributeType.VirtualRelationEnd:
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "DefaultValueForTypeNotAllowed", "VirtualRelationEnd");
                }
            }
            #endregion
            // Assigning null is never treated as "no change", so clearing an already-null default
            // still runs the protection check and SetProperty.
            if (value != null && value.Equals(_defaultValue))
            {
                //do nothing
            }
            else
            {
                if (_containingAttributeCollection != null)
                {
                    var containingClass = _containingAttributeCollection.ContainingClass;
                    // The permission check happens only when a containing class exists, and it
                    // runs before the field is overwritten, so a refusal keeps the old default.
                    containingClass?.ProtectionManager.CheckAttributeChangeDefaultValueAllowed(containingClass.ID, ID);
                }
                _defaultValue = value;
                if (SchemaObjectAttribute == null)
                {
                    //do nothing
                }
                else
                {
                    SetProperty();
                }
            }

        }
    }
    /// <summary>
    /// Language dependence cannot be changed on pickup attributes and is limited to StringType and
    /// TextType, which excludes StringTypeShort. Detached attributes change directly. Attached ones
    /// need a permitted class type and ProtectionManager permission before SetProperty.
    /// </summary>
    public LanguageDependent LanguageDependent
    {
        get
        {
            return _languageDependent;
        }
        set
        {
            if (_languageDependent != value)
            {
                if (PickupAttribute == PickupAttribute.Pickup)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "LanguageDependentPickupNotAllowed");
                }
                if (_attributeValueType != AttributeType.StringType && _attributeValueType != AttributeType.TextType)
                {
                    throw new SPSSchemaBuilderException(typeof(SPSAttribute), "LanguageDependentMustBeString");
                }

                if (SchemaObjectAttribute == null)
                {
                    _languageDependent = value;
                }
                else if (_containingAttributeCollection == null ||
                        _containingAttributeCollection.ContainingClass == null)
                {
                    _languageDependent = value;
                }
                else
                {
                    SPSClass containingClass = _containingAttributeCollection.ContainingClass;
                    if (containingClass.ClassType is ObjectClassType.BasicSchemaTypeClass or ObjectClassType.CustomTypeClass
                        or ObjectClassType.BasicSchemaRelationHelperClass or ObjectClassType.BasicSchemaRelationHelperClass)
                    {
                        throw new SPSSchemaBuilderException(typeof(SPSAttribute), "LanguageDependentTypeOrInternalClass");
                    }

                    containingClass.ProtectionManager.CheckAttributeChangeLanguageDependentAllowed(containingClass.ID, ID);
                    _languageDependent = value;

                    SetProperty();
                }
            }
        }
    }

    /// <summary>
    /// Exposes the base class's display names per language.
    /// </summary>
    public DisplayNameLanguageIndexer DisplayNameLCID => DisplayNameIndexer;

    /// <summary>
    /// Reads and writes the base class's InternalDisplayName.
    /// </summary>
    public string DisplayName
    {
        get => InternalDisplayName;
        set => InternalDisplayName = value;
    }

    public SPSCultureInfoCollection SPSCultureInfo => CultureInfo;

    /// <summary>
    /// Changing history tracking needs no class-type or protection check. It only adds a command
    /// when a schema attribute is wrapped.
    /// </summary>
    public bool DisableHistory
    {
        get
        {
            return _disableHistory;
        }
        set
        {
            if (_disableHistory != value)
            {
                if (SchemaObjectAttribute == null)
                {
                    _disableHistory = value;
                }
                else
                {
                    _disableHistory = value;
                    SetProperty();
                }
            }
        }
    }

    /// <summary>
    /// Auto-increment settings are set only by Initialize or the pickup constructor; the pickup
    /// constructor turns them off.
    /// </summary>
    public bool AutoIncrement { get; internal set; }

    public long AutoIncrementSeed { get; internal set; }

    public bool AutoNumbering { get; internal set; }

    /// <summary>
    /// The internal setter bypasses every rule and sends no command. It is meant for loading code,
    /// not for user-facing changes.
    /// </summary>
    public AttributeType AttributeValueType
    {
        get
        {
            return _attributeValueType;
        }
        internal set
        {
            _attributeValueType = value;
        }
    }

    /// <summary>
    /// Public read, internal write; it starts as AllowWrite in every constructor.
    /// </summary>
    public AttributeReadOnly ReadOnly // Do not delete use in Dataterminal
    {
        get
        {
            return _readOnly;
        }
        internal set
        {
            _readOnly = value;
        }
    }

    /// <summary>
    /// Public code changes the length through ResizeSPSAttribute, which enforces the string-type
    /// rule and the protection check.
    /// </summary>
    public int AttributeLength
    {
        get
        {
            return _attributeLength;
        }
        internal set
        {
            _attributeLength = value;
        }
    }

    /// <summary>
    /// Scale can be set only before the attribute wraps a schema object. After that, ResizeDecimal
    /// is the path that sends the change as a command.
    /// </summary>
    public int Scale
    {
        get { return _scale; }
        set
        {
            if (InternalObject != null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "ScaleUpdate");
            }
            _scale = value;
        }
    }

    /// <summary>
    /// Follows the same rule as Scale: any write throws once InternalObject is set.
    /// </summary>
    public int Precision
    {
        get { return _precision; }
        set
        {
            if (InternalObject != null)
            {
                throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PrecisionUpdate");
            }
            _precision = value;
        }
    }

    /// <summary>
    /// The Internal* setters below write their fields directly, with no validation, no protection
    /// check and no command.
    /// </summary>
    internal bool InternalDisableHistory
    {
        set
        {
            _disableHistory = value;
        }
        get
        {
            return _disableHistory;
        }
    }

    internal ProtectionLevel InternalProtectionLevel
    {
        set
        {
            _protectionLevel = value;
        }
    }

    internal int InternalScale
    {
        set
        {
            _scale = value;
        }
    }

    internal int InternalPrecision
    {
        set
        {
            _precision = value;
        }
    }

    internal AttributeAllowNull InternalAllowNull
    {
        set
        {
            _allowNull = value;
        }
    }

    internal object InternalDefaultValue
    {
        set
        {
            _defaultValue = value;
        }
    }

    /// <summary>
    /// Fixed at construction or by Initialize; there is no public setter.
    /// </summary>
    public AttributeProxyRole UseForProxy => _useForProxy;

    public AttributeIndexType HasIndex => _hasIndex;

    /// <summary>
    /// False while no schema attribute is wrapped.
    /// </summary>
    public bool IsUsedInTypeAttribute
    {
        get
        {
            if (SchemaObjectAttribute != null)
                return SchemaObjectAttribute.IsUsedInTypeAttribute;
            return false;
        }
    }

    /// <summary>
    /// Pickup or NoPickup decides whether PickupClass and PickupAttributeName try to resolve their
    /// values from the relation.
    /// </summary>
    public PickupAttribute PickupAttribute { get; internal set; }

    /// <summary>
    /// For pickups, the class is resolved on first read. If Builder does not contain the other
    /// side's class, the result stays null, and a later read retries the lookup.
    /// </summary>
    public SPSClass PickupClass
    {
        get
        {
            if (PickupAttribute == PickupAttribute.Pickup)
            {
                if (_pickupClass == null)
                {
                    InitPickupFromSchemaObjectAttribute();
                }
            }
            return _pickupClass;
        }
    }
    internal SPSClass InternalPickupClass
    {
        set { _pickupClass = value; }
    }

    /// <summary>
    /// For pickups, the name is resolved on first read from whichever relation end is not this
    /// attribute. Non-pickup attributes return whatever was stored, normally null.
    /// </summary>
    public string PickupAttributeName
    {
        get
        {
            if (PickupAttribute == PickupAttribute.Pickup)
            {
                if (_pickupAttributeName == null)
                {
                    InitPickupFromSchemaObjectAttribute();
                }
            }
            return _pickupAttributeName;
        }
    }
    internal string InternalPickupAttributeName
    {
        set { _pickupAttributeName = value; }
    }

    /// <summary>
    /// Starts as NotPrimaryKey in the constructors and changes through this internal property or
    /// Initialize, with no command sent.
    /// </summary>
    internal AttributePrimaryKey PrimaryKey
    {
        get
        {
            return _primaryKey;
        }
        set
        {
            _primaryKey = value;
        }
    }

    /// <summary>
    /// NoRelation while no schema attribute is wrapped.
    /// </summary>
    public AttributeRelationRole RelationRole
    {
        get
        {
            if (SchemaObjectAttribute != null)
            {
                return SchemaObjectAttribute.RoleInRelation;
            }
            return AttributeRelationRole.NoRelation;
        }
    }

    /// <summary>
    /// Used by the collection to attach or detach the attribute. Setting it changes which class the
    /// setters check against.
    /// </summary>
    internal SPSAttributeCollection ContainingAttributeCollection
    {
        get { return _containingAttributeCollection; }
        set { _containingAttributeCollection = value; }
    }

    /// <summary>
    /// Looks up the implemented relation by ID in Builder.Relations. It returns null when detached,
    /// when no relation is implemented or when there is no builder.
    /// </summary>
    public SPSRelation Relation
    {
        get
        {
            if (SchemaObjectAttribute != null)
            {
                if (SchemaObjectAttribute.ImplementedRelation != null)
                {
                    if (Builder != null)
                    {
                        return Builder.Relations[SchemaObjectAttribute.ImplementedRelation.ID];
                    }
                }
            }
            return null;
        }
    }
    #endregion

    #region private
    /// <summary>
    /// Sends one AttributePropertyChanger command carrying this attribute. Callers update their
    /// fields first, so the command is built from the new values. A detached attribute issues
    /// nothing.
    /// </summary>
    private void SetProperty()
    {
        if (SchemaObjectAttribute == null)
        {
            //do nothing
        }
        else
        {
            Builder.ExecuteCommand(new AttributePropertyChanger(Manager, Builder, this));
        }
    }

    /// <summary>
    /// Resolves a pickup's target from the implemented relation: the other side must be a
    /// PickupValueClass, and this attribute must be the left or right attribute of that relation.
    /// The target name is taken from the opposite end, or from its IDForVirtualRelation attribute
    /// when that end is virtual.
    /// </summary>
    internal void InitPickupFromSchemaObjectAttribute()
    {
        if (SchemaObjectAttribute == null)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupWithoutClassAndSchemaAttribute");
        }
        // use the implemented relation to find both the destination package class and attribute name
        if (SchemaObjectAttribute.RoleInRelation == AttributeRelationRole.NoRelation ||
            SchemaObjectAttribute.RelationOtherSide == null ||
            SchemaObjectAttribute.RelationOtherSide.ClassType != ObjectClassType.PickupValueClass)
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupSchemaAttributeNoPickup");
        }

        // The class is assigned only when Builder knows the other side's ID. Otherwise
        // _pickupClass keeps its previous value.
        if (Builder != null && Builder.Classes.Contains(SchemaObjectAttribute.RelationOtherSide.ID))
        {
            _pickupClass = Builder.Classes[SchemaObjectAttribute.RelationOtherSide.ID];
        }
        // Example: if this attribute is the relation's left attribute and the right attribute is
        // virtual, the name of the right attribute's IDForVirtualRelation is used as the pickup
        // name.
        if (SchemaObjectAttribute.ImplementedRelation.LeftAttribute.Name == Name)
        {
            if (SchemaObjectAttribute.ImplementedRelation.RightAttribute.IsVirtual)
            {
                _pickupAttributeName = SchemaObjectAttribute.ImplementedRelation.RightAttribute.IDForVirtualRelation.Name;
            }
            else
            {
                _pickupAttributeName = SchemaObjectAttribute.ImplementedRelation.RightAttribute.Name;
            }
        }
        else if (SchemaObjectAttribute.ImplementedRelation.RightAttribute.Name == Name)
        {
            if (SchemaObjectAttribute.ImplementedRelation.LeftAttribute.IsVirtual)
            {
                _pickupAttributeName = SchemaObjectAttribute.ImplementedRelation.LeftAttribute.IDForVirtualRelation.Name;
            }
            else
            {
                _pickupAttributeName = SchemaObjectAttribute.ImplementedRelation.LeftAttribute.Name;
            }
        }
        else
        {
            throw new SPSSchemaBuilderException(typeof(SPSAttribute), "PickupSchemaAttributeNoPickup");
        }
    }
    #endregion

    #region internal properties
    /// <summary>
    /// Writes the field directly, skipping the pickup and string-type checks of LanguageDependent.
    /// </summary>
    internal LanguageDependent InternalLanguageDependent
    {
        set { _languageDependent = value; }
    }

    /// <summary>
    /// Sends an AttributeSetFlag command carrying the flag for this attribute. It does nothing when
    /// no schema attribute is wrapped.
    /// </summary>
    internal void SetFlag(SchemaObjectFlag flag)
    {
        if (SchemaObjectAttribute == null)
        {
            //do nothing
        }
        else
        {
            Builder.ExecuteCommand(new AttributeSetFlag(Manager, Builder, this, flag));
        }
    }
    #endregion
}
