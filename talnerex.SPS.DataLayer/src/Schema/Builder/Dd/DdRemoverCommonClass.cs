/*
 * Removes a common class like the base remover, but first deletes the class's constraint rule from
 * the database each time one of its tables is dropped.
 */
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Builder.Dd
{
    internal class DdRemoverCommonClass : DdRemover
    {
        public DdRemoverCommonClass(SchemaBuilderSchemaClass schemaBuilderSchemaClass) : base(schemaBuilderSchemaClass)
        {
            SchemaBuilderDbRules = new SchemaBuilderDbRules(schemaBuilderSchemaClass);
        }

        protected readonly SchemaBuilderDbRules SchemaBuilderDbRules;

        protected override void DbDrop(ObjectClass objectClass, string tableName, SchemaDataConnector dataConnector)
        {
            // The constraint rule goes before the table drop.
            SchemaBuilderDbRules.DeleteRuleFromDb(objectClass, RuleType.Constraint, SchemaRuleTarget.CommonClass);

            base.DbDrop(objectClass, tableName, dataConnector);
        }
    }
}
