/*
 * Changes only how a subquery's rows are concatenated: it uses FOR JSON PATH and JSON_VALUE
 * instead of FOR XML, so column values are not stripped of control characters first.
 */
using talnerex.SPS.DataLayer.Configuration;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class VisitorBuilderSqlForFunctionExpressionType2016 : VisitorBuilderSqlForFunctionExpressionType
    {
        internal VisitorBuilderSqlForFunctionExpressionType2016(VisitorBuilderSqlForBaseExpression columnExpressionVisitor,
            SPSParameterCollection spsParameters, int? schemaVersionMinor = null) : 
            base(columnExpressionVisitor, spsParameters, schemaVersionMinor)
        {
        }

      protected override string GetPreSelectSqlForCombine()
        {
            return "JSON_VALUE(REPLACE(REPLACE(";
        }

        protected override string GetEndingSqlForCombine()
        {
            // Rows a and b give [{"_":"a"},{"_":"b"}]; '{},' drops rows whose value was NULL,
            // removing '"},{"_":"' leaves [{"_":"ab"}], and $[0]._ reads ab.
            return "FOR JSON PATH),'{},',''),'\"},{\"_\":\"',''),'$[0]._'";
        }

        protected override string GetColumnSqlForCombine(string columnSql)
        {
            return "_=" + columnSql;
        }
    }
}
