/*
 * Link from a type to one related data definition, with its cardinality, load mode and protection
 * level.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IConfigurationItemToDataDefinition : ISchemaClassTableMember
  {
    IDataDefinition RelatedDataDefinition { get; }
    Cardinality RelatedClassCardinality { get; }
    OnDemandLoad OnDemandLoad { get; }
    ProtectionLevel ProtectionLevel { get; }
  }
}
