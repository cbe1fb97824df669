/*
 * Supplies the T-SQL fragments that join a column's values into one string through FOR JSON PATH.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class BuilderSqlForFunctionExpressionType2016 : BuilderSqlForFunctionExpressionType
    {
        internal BuilderSqlForFunctionExpressionType2016(BuilderSqlForBaseExpression columnExpressionVisitor, SPSParameterCollection spsParameters) : base(columnExpressionVisitor, spsParameters)
        {
        }

        protected override string GetPreSelectSqlForCombine()
        {
            return "JSON_VALUE(REPLACE(REPLACE(";
        }

        protected override string GetEndingSqlForCombine()
        {
            // Worked case: [{"_":"a"},{},{"_":"b"}] first loses "{}," and then the "},{"_":"
            // separators, which leaves [{"_":"ab"}]. JSON_VALUE then reads "ab" at $[0]._.
            return "FOR JSON PATH),'{},',''),'\"},{\"_\":\"',''),'$[0]._'";
        }

        protected override string GetColumnSqlForCombine(string columnSql)
        {
            // Aliases the column as _, the key that the separator and path above rely on.
            return "_" +
                   "=" + columnSql;
        }
    }
} 
