/*
 * Inherits every combine fragment of the 2016 builder unchanged, so both visitors emit identical
 * JSON-based concatenation SQL.
 */
namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class BuilderSqlForFunctionExpressionType2017 : BuilderSqlForFunctionExpressionType2016
    {
        internal BuilderSqlForFunctionExpressionType2017(BuilderSqlForBaseExpression columnExpressionVisitor, SPSParameterCollection spsParameters) : base(columnExpressionVisitor, spsParameters)
        {
        }
    }
} 
