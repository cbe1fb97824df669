/*
 * Variant builder that differs from VisitorBuilderSqlForBaseExpression only in handing function
 * expressions to VisitorBuilderSqlForFunctionExpressionType2016, while literals, operators,
 * attributes, joins and security nodes use the inherited visitors.
 */
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql.QueryCreation
{
    internal class VisitorBuilderSqlForBaseExpression2016 : VisitorBuilderSqlForBaseExpression
    {
        public VisitorBuilderSqlForBaseExpression2016(JoinDisposerAliasTable joinDisposerAliasTable, SPSParameterCollection spsParameters, int? schemaVersionMinor = null)
            : base(joinDisposerAliasTable, spsParameters, schemaVersionMinor)
        {
        }

        public override BaseExpression Visit(FunctionOperatorExpression expression)
        {
            // InsteadOfExpression still takes precedence and is visited with this builder, so
            // functions nested inside it also reach this override.
            if (expression.InsteadOfExpression != null) expression.InsteadOfExpression.AcceptVisitor(this);
            else expression.AcceptVisitor(new VisitorBuilderSqlForFunctionExpressionType2016(this, SpsParameters, SchemaVersionMinor));
            return expression;
        }
    }
}
