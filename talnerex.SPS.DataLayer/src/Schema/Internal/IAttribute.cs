/*
 * Read-only view of one schema attribute. Beyond ISchemaItem it gives the column name and type;
 * key, index, null, read-only and timestamp settings; size; history and auto-number flags; and the
 * default value. It also gives its relation side, along with the data definition and attribute on
 * the other side.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IAttribute : ISchemaItem
  {
    AttributePrimaryKey PrimaryKey { get; }
    AttributeIndexType HasIndex { get; }
    IAttribute IDForVirtualRelation { get; }
    IDataDefinition BelongsToSchemaObjectClass { get; }
    IObjectTreeStructure UsedInObjectTreeStructure { get; }

    string DbColumnName { get; }

    bool AutoIncrement { get; }
    long AutoIncrementSeed { get; }
    bool AutoNumbering { get; }

    bool IsVirtual { get; }

    bool DisableHistory { get; }
    bool IsMandatoryHistoryAttribute { get; }
    bool IsUsedInCommonConstraints { get; }
    bool IsHistoryAttribute { get; }
    bool IsDisabledHistoryAttribute { get; }
    bool IsHistoryRelationAttribute { get; }
    bool IsBasicAttribute { get; }
    /// <summary>
    /// Schema.AttributeType from the enclosing namespace, where StringType is 0 and Unknown is 200.
    /// </summary>
    AttributeType AttributeValueType { get; }
    AttributeTimeStamp IsTimeStamp { get; }
    IRelation ImplementedRelation { get; }
    IDataDefinition RelationOtherSide { get; }
    IAttribute RelationAttributeOtherSide { get; }
    bool IsUsedInTypeAttribute { get; }
    Object DefaultValue { get; }
    LanguageDependent LanguageDependent { get; }
    AttributeRelationSide AttributeRelationSide { get; }

    /// <summary>
    /// Schema.AttributeRelationRole, not the internal query enum, so LeftSide is 1 here and 0
    /// there.
    /// </summary>
    AttributeRelationRole RoleInRelation { get; }
    int AttributeLength { get; }
    int Precision { get; }
    int Scale { get; }
    AttributeAllowNull AllowNull { get; }
    AttributeReadOnly ReadOnly { get; }
    IDictionarySchemaBase<IIndex> BelongsToIndex { get; }
    AttributeDataProtection DataProtectionIgnored { get; }
    String DbColumnType { get; }
    SPSReaderAttribute ReaderAttribute { get; }
  }
}
