/*
 * Variant builder that differs from VisitorBuilderSqlForBaseExpression only in handing function
 * expressions to VisitorBuilderSqlForFunctionExpressionType2017; every other node type is written
 * by the inherited visitors.
 */
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class VisitorBuilderSqlForBaseExpression2017 : VisitorBuilderSqlForBaseExpression
    {
        public VisitorBuilderSqlForBaseExpression2017(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters, int? schemaVersionMinor = null)
            : base(joinDisposerAliasTable, spsParameters, schemaVersionMinor)
        {
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            // A replacement expression is visited with this builder, so any function inside it
            // dispatches back to this override rather than the base one.
            if (expression.InsteadOfExpression != null)
            {
                expression.InsteadOfExpression.AcceptVisitor(this);
            }
            else
            {
                expression.AcceptVisitor(new VisitorBuilderSqlForFunctionExpressionType2017(this, SpsParameters, SchemaVersionMinor));
            }
            return expression;
        }
    }
}
