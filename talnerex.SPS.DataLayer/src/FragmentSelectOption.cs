/*
 * Two flag enums that say which columns and which fragments a request loads. Each has five base
 * bits plus a bit at 16, and a long list of alias names that are only combinations of those bits.
 * Many aliases share one numeric value, so code cannot tell them apart at run time; an option acts
 * through its bits, not its name.
 */
using System;

namespace talnerex.SPS.DataLayer
{
    [Flags]
    public enum ColumnSelectOption
    {
        /// <summary>
        /// With None equal to 0, HasFlag(None) is true for every value, so None can only be
        /// detected with ==.
        /// </summary>
        None = 0,
        All = 1,
        Basic = 2,
        List = 4,
        /// <summary>
        /// In the aliases below, WithoutBlobColumns appears only together with All, for example
        /// DEFAULT_SELECT = 1 | 8 | 4 = 13.
        /// </summary>
        WithoutBlobColumns = 8,
        /// <summary>Keeps the security columns, which the request otherwise suppresses.</summary>
        SecurityColumns = 16 | List,

        // Names the callers use: every schema attribute plus the caller's column list.
        AllColumns = All | List, AllProperties = All | List, AllItems = All | List, LoadAll = All | List,
        /// <summary>
        /// All of these equal 5 (All | List), the same value as AllColumns, so == cannot tell them
        /// apart.
        /// </summary>
        DisplayAllColumns = All | List, AllAttributesDefined = All | List, AllAttributesDefinedWithCultures = All | List,
        AllColumnsWithDescriptions = All | List, AddSystemAndUserdefinedColumns = All | List, AllSelected = All | List,
        WithAttributes = All | List, Default = All | List, DEFAULT_SELECT_WITH_BLOB = All | List,
        USE_ALL_INSTANCES = All | List, InheritedAttributes = All | List, DefinedAttributes = All | List,
        LoadedColumns = All | List, Standard = All | List,
        // All attributes but the blob columns, plus the column list.
        AllButBinary = All | WithoutBlobColumns | List, NoBlobs = All | WithoutBlobColumns | List,
        /// <summary>
        /// DEFAULT_SELECT differs from Default only by the blob bit: 13 against 5.
        /// </summary>
        DEFAULT_SELECT = All | WithoutBlobColumns | List,
        /// <summary>
        /// 1 | 4 | 20 = 21. Because SecurityColumns already includes List, HasFlag(SecurityColumns)
        /// needs both the 16 bit and the 4 bit.
        /// </summary>
        ReadFullAndSecurity = All | List | SecurityColumns,
        // The basic attributes (primary key, object id, type relation) plus the column list.
        BasicColumns = Basic | List, IncludeKeyColumns = Basic | List, IncludeMetaInformation = Basic | List,
        AddPrimaryKey = Basic | List, NoneWithID = Basic | List, PrimaryKeys = Basic | List,
        KeyAndDisplayColumns = Basic | List, AdditionalAndPrimaryKeyColumns = Basic | List,
        KeysAndConfiguredColumnsOnly = Basic | List, TypeAndID = Basic | List, IdAndDescription = Basic | List,
        ObjectIDColumn = Basic | List, ObjectID = Basic | List, Minimal = Basic | List, Minimum = Basic | List,
        Required = Basic | List, AddMandatoryColumns = Basic | List, AddObjectTitleColumn = Basic | List,
        /// <summary>
        /// NoData is Basic alone (2), the only name in this group without the List bit.
        /// </summary>
        UseFalseSetting = Basic | List, BusinessAndSystem = Basic | List, NoData = Basic,
        ColumnNames = Basic | List, SpecificColumns = Basic | List, SpecifiedColumns = Basic | List,
        /// <summary>
        /// 2 | 4 | 20 = 22, the basic columns with the security columns kept.
        /// </summary>
        SpecifiedColumnsIncludeDefaultAndSecurityColumn = Basic | List | SecurityColumns,
        // Only the caller's column list.
        NoneFragment = List, Select = List, Selected = List, SelectOnlyInDataExpression = List,
        /// <summary>
        /// Every name from here through RelatedStructureData is exactly List (4), so they all
        /// compare equal to each other and to List.
        /// </summary>
        SelectSimpleColumns = List, AllSelectable = List, TableField = List, MultiSelect = List, ForSelect = List, DataColumnsOnly = List,
        ValueColumns = List, OnlyOnce = List, Business = List, DefinedColumns = List, InternalID = List,
        UseColumnsParam = List, Columns = List, ColumnList = List, Specified = List,
        SelectSpecified = List, SelectedColumns = List, SelectedAttributes = List,
        AttributesIDsOnly = List, OnlyItems = List, SimpleColumns = List, Custom = List, CustomColumns = List,
        Dql = List, ExcludeAll = List, IncludeListedInDefaultColumns = List, NoSecurityNoRefFieldNoSortOption = List,
        FirstDepthColumns = List, IncludeSpecificProperties = List, Included = List, RequestedOnly = List,
        DataTableColumns = List, CreateDisplayColumns = List, SelectListOnly = List, SelectedColumnOnly = List,
        OnlyCaptions = List, BusinessError = List, Collective = List, Expresssions = List, ID_ID_EXT_EXPRESSION = List,
        ListDetailedView = List, LoadSelected = List, Other = List, SelectDistinct = List, EmptyList = List,
        CoreTables = List, OnlySelectedColumns = List, SelectSpecificityColumns = List, ExplicitOnly = List,
        Expression = List, External = List, OnlyColumns = List, Query = List, RequestedColumns = List,
        ExpressionList = List, InsertColumns = List, PlainColumns = List, RestrictedColumns = List,
        SelectDefinedPropertiesOnly = List, TablesOnly = List, UseColumnListOnlyWithPanic = List, Explicit = List,
        DataListGrid = List, Direct = List, Display = List, Named = List, OneToM = List, OnlySpecifiedColumns = List,
        SelectRelations = List, SelectDataUnique = List, Sorted = List, UsePredefinedColumns = List, Count = List,
        CountBaseColumn = List, Auto = List, FragmentVisible = List, AddColumnsToSelectClause = List,
        AdditionalColumns = List, AdditionalFieldsOnly = List, ManualyOnly = List, NulledFieldList = List,
        RelatedStructureData = List
    }

    /// <summary>
    /// Uses the same values 1, 4 and 8 as ColumnSelectOption, but 2 is Mandatory and 16 is
    /// ForUpdate, a plain bit with no List folded in. ArchivingService loads objects with All.
    /// </summary>
    [Flags]
    public enum FragmentSelectOption
    {
        None = 0,
        All = 1,
        Mandatory = 2,
        List = 4,
        WithoutBlobColumns = 8,
        /// <summary>Locks the loaded fragments for update.</summary>
        ForUpdate = 16,

        // Names the callers use: fragments added automatically, or none (the caller adds them).
        IncludeAllFragments = All, AllFragmentsDefined = All, LoadAll = All | List,
        /// <summary>
        /// Simple and CreateObjectMapping equal Mandatory (2), and Modifiable is 0, the same as
        /// None.
        /// </summary>
        Simple = Mandatory, CreateObjectMapping = Mandatory, Modifiable = None,
        /// <summary>
        /// Every name on these lines is 0, so HasFlag with any of them returns true for every
        /// value.
        /// </summary>
        NoneFragment = None, FragmentWithName = None, IncludeNeededFragments = None, Single = None,
        BusinessAndRelations = None, SelectedFragments = None, SpecificFragments = None, useAdditionalColumns = None
    }
}
