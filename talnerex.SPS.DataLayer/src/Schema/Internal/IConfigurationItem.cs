/*
 * Describes a type that groups data definitions. It gives the definition IDs it uses and requires,
 * meta info per class, used-in-type and type-ID column names, and related classes split by single
 * or multi and mandatory or optional. It also gives cardinality, load and protection per class,
 * and auto-number settings.
 */
using System;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IConfigurationItem : ISchemaItem
  {
    Guid[] GetDataDefinitionIds();
    Guid[] GetMandatoryDataDefinitionIds();
    IDictionaryBase<string, IMetaInfo> GetMetaInfoForClass(Guid ddId);
    string DefaultUsedInTypeColumnName { get; }
    string GetUsedInTypeColumnName(string forDdName);
    string GetUsedInTypeColumnName(IDataDefinition forDd);
    string GetTypeIDColumnName(IDataDefinition forDd);
    IDictionarySchemaBase<IDataDefinition> RelatedClasses { get; }
    IDictionarySchemaBase<IDataDefinition> RelatedClassesSingleMandatory { get; }

    IDictionarySchemaBase<IDataDefinition> RelatedClassesMultiMandatory { get; }
    IDictionarySchemaBase<IDataDefinition> RelatedClassesSingleOptional { get; }
    IDictionarySchemaBase<IDataDefinition> RelatedClassesMultiOptional { get; }
    IConfigurationItemToDataDefinition[] ObjectTypeToClass { get; }

    IDataDefinition BaseDataDefinition { get; }

    /// <summary>
    /// Cardinality can be asked by IDataDefinition or by Guid, but protection level and on-demand
    /// load only by Guid.
    /// </summary>
    Cardinality GetCardinality(IDataDefinition dataDefinition);
    ProtectionLevel GetProtectionLevelForDataDefinition(Guid ddId);

    Cardinality GetCardinality(Guid ddId);
    OnDemandLoad GetOnDemandLoad(Guid ddId);

    /// <summary>
    /// Digits and prefix share names and types with the CreateAutoNumberInsertTriggers parameters.
    /// </summary>
    int AutoNumberDigits { get; }
    IAttribute AutoNumberAttribute { get; }
    string AutoNumberPrefix { get; }

    IDictionarySchemaBase<IAttribute> ObjectTypeToClassAttributes { get; }
  }
}
