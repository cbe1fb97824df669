/*
 * Plain holder that groups a query filter condition with a query column and schema class and
 * attribute names.
 */
namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
    using Valnonex.Pandora.Contracts.DataQuery;
    using Valnonex.Persistence.Contracts;

    public class QueryConditionInfo
    {
        public QueryFilterCondition Condition;

        public QueryColumn Column;

        public string SchemaClassName;

        public string AttributeName;
    }
}
