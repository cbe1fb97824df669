/*
 * Keeps the 2016 builder's output unchanged: it only passes its arguments to that constructor, so
 * concatenating subqueries still use FOR JSON PATH and JSON_VALUE, and other functions render as
 * in the base class.
 */
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class VisitorBuilderSqlForFunctionExpressionType2017 : VisitorBuilderSqlForFunctionExpressionType2016
    {
        internal VisitorBuilderSqlForFunctionExpressionType2017(VisitorBuilderSqlForBaseExpression columnExpressionVisitor,
            SPSParameterCollection spsParameters, int? schemaVersionMinor = null) : 
            base(columnExpressionVisitor, spsParameters, schemaVersionMinor)
        {
        }
    }
}
