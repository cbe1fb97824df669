/*
 * Declares the database work that schema creation needs. It builds on IConnector and on the
 * security-view calls of ISchemaCreatorSecurity. The calls cover parameterized metadata DML;
 * creating, reading, altering, renaming and dropping tables, columns, indexes, relations,
 * sequences and schemas; and generating constraints, triggers and tree-structure procedures.
 * Several Create and Add methods take a requested database object name and return a string, and
 * the Drop methods take object names again. Some methods address a table together with its
 * database schema, others by table name alone.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using SPSAttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;
using SPSDataDefinition = talnerex.SPS.DataLayer.Schema.Internal.IDataDefinition;
using Sql = talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
  /// <summary>
  /// The query, select, update and static connectors beside it extend IConnectorBase, but this one
  /// extends IConnector and also carries every ISchemaCreatorSecurity member.
  /// </summary>
  internal interface ISchemaCreatorConnector : IConnector, ISchemaCreatorSecurity
  {
    /// <summary>
    /// The params array may be empty or hold several parameters, and CreateMetaParameter returns
    /// the DbParameter type this method takes.
    /// </summary>
    void ExecuteMetaDml(string commandText, params DbParameter[] parameters);
    /// <summary>
    /// The type here is System.Data.DbType, not the schema
    /// AttributeType. Do not mix up the two enums.
    /// </summary>
    DbParameter CreateMetaParameter(string name, System.Data.DbType dbType, object value);

    void CreateTable(DbDefinitionTable tableDefinition);
    DbDefinitionColumn[] GetTableInformation(string dbSchemaName, string dbTableName);
    DbDefinitionColumn AddColumnToTable(string dbSchemaName, string tableName, SchemaDefinitionColumn attributeDefinition);
    DbDefinitionColumn ParseColumnInfoFromTable(string dbSchemaName, string tableName, string columName);
    /// <summary>
    /// SPSAttributeType aliases Schema.AttributeType. Query.AttributeType numbers the same names
    /// differently (StringType is 0 in the schema enum and 1 in the query enum), so values must not
    /// be cast between the two.
    /// </summary>
    void SetDefaultForColumn(string dbSchema, string tableName, string columnName, SPSAttributeType attributeType, object defaultValue);

    void ChangeAllowNullForColumn(string tableName, string columnName, AttributeAllowNull newAllowNullValue);

    /// <summary>
    /// Key columns and included columns come as separate arrays, indexType is an AttributeIndexType
    /// whose NoIndex is 0, and the result comes back as a string.
    /// </summary>
    string AddIndexToTable(string dbSchemaName, string tableName, string[] keyColumnNames, string[] includeColumnNames, AttributeIndexType indexType, string indexName);

    /// <summary>
    /// RelationCascade here resolves to the enum of this namespace, because the enclosing namespace
    /// wins over using directives. That enum has four values, while the schema enum of the same
    /// name has two, so DeleteCacade is 2 here but 1 there.
    /// </summary>
    string AddRelationToTable(string tableNameLeft, string columnNameLeft, string tableNameRight, string columnNameRight, RelationCascade relationCascade);

    void ResizeNVarCharColumn(string dbSchema, string tableName, string columnName, int newSize);
    void ResizeDecimalColumn(string dbSchema, string tableName, string columnName, int newScale, int newPrecision);
    void RenameColumn(string dbSchema, string tableName, string oldColumnName, string newColumnName);
    void RenameTable(string dbSchema, string oldTableName, string newTableName);
    void DropRelation(string relationName);
    void DropColumn(string dbSchema, string tableName, string columnName);
    void DropTable(string dbSchema, string tableName);
    void DropIndex(string tableName, string indexName);
    bool TableExist(string dbSchema, string tableName);
    bool DataBaseExist(string databaseName);
    bool TableHasAttribute(string dbSchemaName, string tableName, string columnName);

    string CreateCommonClassConstraint(string tableName, Guid ddId, SchemaDefinitionCommonClassType[] commonClassType, string dbConstraintName);

    string CreateSimpleCommonClassConstraint(string tableName, Guid ddId, SchemaDefinitionCommonClassType[] commonClassType, string dbConstraintName);

    /// <summary>
    /// Constraint functions are keyed by the table's Guid, not by its name, and dropping one also
    /// takes a database name.
    /// </summary>
    bool ConstraintFunctionExists(Guid tableId);
    void DropConstraintFunction(Guid tableId, string dbName);

    string CreateCommonClassUpdateTrigger(
      string tableName,
      SchemaDefinitionCommonClassType[] commonClassType,
      List<string> columns,
      string usedInTypeColumnName,
      SchemaDefinitionSecurityStructure securityStructure,
      string dbTriggerName);

    string CreateCommonClassInsertTrigger(
      string tableName,
      SchemaDefinitionCommonClassType[] commonClassType,
      List<string> columns,
      string usedInTypeColumnName,
      SchemaDefinitionSecurityStructure securityStructure,
      string dbTriggerName);

    /// <summary>
    /// Trigger names come in as an array and nothing is returned, unlike the single-trigger methods
    /// that take one name and return a string.
    /// </summary>
    void CreateHistoryTriggers(string className, string dbSchemaName, string tableName, List<string> columns, List<string> mandatoryColumns, List<string> updateCheckColumns, RuleType[] ruleType, string[] dbTriggerName);

    /// <summary>
    /// Both trigger names are ref parameters, so the call can overwrite the caller's variables.
    /// prefix and digits match IConfigurationItem.AutoNumberPrefix and AutoNumberDigits in name and
    /// type.
    /// </summary>
    void CreateAutoNumberInsertTriggers(
      string baseTableName, string baseColumnName, string usedInTypeColumnName,
      string typeTableName, string typeTableColumnName,
      string prefix, int digits, string sequenceName,
      ref string dbTypeTableTriggerName, ref string dbClassTableTriggerName);

    void DropConstraint(string tableName, string constraintName);
    void DropTrigger(string triggerName);
    void DropStoredProcedure(string procedureName);
    string CreateTypeDeleteTrigger(string tableName, Guid typeSchemaID, string[] commonClasses, string classTableUsedInTypeColumnName, string classTableTypeIDColumnName, string dbTriggerName);

    /// <summary>
    /// Path-based trees use DbTreeStructureData and parent-child trees use
    /// DbTreeParentChildStructureData, and each shape has its own creation and initialization
    /// methods.
    /// </summary>
    void RepairTreeStructure(DbTreeStructureData pathTreeStructureData);
    void CreateTreeStructureProcedures(DbTreeStructureData pathTreeStructureData);
    void CreateTreeParentChildStructureProcedures(DbTreeParentChildStructureData parentChildStructureData);
    void InitializeTreeStructureData(DbTreeStructureData pathTreeStructureData);
    void InitializeParentChildTreeStructureData(DbTreeParentChildStructureData pathTreeStructureData);
    void ChangeStringAttributeToTextInDb(string dbSchema, string tableName, string attributName);

    /// <summary>
    /// The seed is a long, the same type as IAttribute.AutoIncrementSeed.
    /// </summary>
    void CreateSequence(long seed, string sequenceName);
    void DropSequence(string sequenceName);

    void CreateSchema(string schemaName);

    void SetHiddenColumn(string objectPrimaryTable, Guid id);
    void SetObsoleteColumn(string objectPrimaryTable, Guid id);
  }
}
