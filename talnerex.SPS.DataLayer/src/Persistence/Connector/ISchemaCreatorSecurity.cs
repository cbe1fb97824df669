/*
 * Groups the three security calls that ISchemaCreatorConnector inherits, each taking a
 * SchemaDefinitionSecurityStructure: creating security views, and initializing or updating
 * security performance columns.
 */
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  internal interface ISchemaCreatorSecurity
  {
    void CreateSecurityViews(SchemaDefinitionSecurityStructure viewDefinition);
    void UpdateSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition);
    void InitializeSecurityPerformanceColumns(SchemaDefinitionSecurityStructure viewDefinition);
  }
}
