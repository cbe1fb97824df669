/*
 * Schema description of a data class. IDbTable gives its table location and ISchemaItem its
 * identity, and it adds attribute tables, the types using it, its class type, language class
 * links, and type-class and schema flags.
 */
using System;

using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IDataDefinition :IDbTable, ISchemaItem
  {
    string GetUsedInTypeColumnName(IConfigurationItem forType);
    bool DisableHistory { get; }
    IDictionarySchemaBase<IAttribute> AttributeTable { get; }
    IAttribute GetPickupValueAttribute { get; }
    IDictionarySchemaBase<IAttribute> RelatedAttributesTable { get; }
    IDictionarySchemaBase<IConfigurationItem> UsedInTypeTable { get; }
    bool IsUsedMultipleInAnyType { get; }
    ObjectClassType ClassType { get; }
    /// <summary>
    /// Language class and owner each come twice, as a Guid and as the resolved IDataDefinition.
    /// </summary>
    Guid LanguageClassID { get; }
    IDataDefinition LanguageDataDefinition { get; }
    Guid OwnerOfLanguageClassID { get; }
    IDataDefinition OwnerOfLanguageClass { get; }
    bool IsTypeClass { get; }
    IConfigurationItem DefinedConfigurationItem { get; }
    bool HasCommonClassSchema { get; }
    bool HasArchiveSchema { get; }
  }
}
